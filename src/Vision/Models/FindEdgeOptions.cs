namespace BRAVANIA.Vision.Models;

/// <summary>
/// 找边选项。
/// </summary>
public sealed class FindEdgeOptions
{
}
