namespace BRAVANIA.Vision.Models;

/// <summary>
/// 找圆选项。
/// </summary>
public sealed class FindCircleOptions
{
}
