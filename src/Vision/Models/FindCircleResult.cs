namespace BRAVANIA.Vision.Models;

/// <summary>
/// 找圆结果。
/// </summary>
public sealed class FindCircleResult
{
}
