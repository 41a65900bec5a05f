namespace BRAVANIA.Vision.Models;

/// <summary>
/// 偏移计算结果。
/// </summary>
public sealed class OffsetCalculationResult
{
}
