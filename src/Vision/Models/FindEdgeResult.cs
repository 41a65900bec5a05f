namespace BRAVANIA.Vision.Models;

/// <summary>
/// 找边结果。
/// </summary>
public sealed class FindEdgeResult
{
}
