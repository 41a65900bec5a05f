namespace BRAVANIA.Vision.Models;

/// <summary>
/// N 点标定结果。
/// </summary>
public sealed class NPointCalibrationResult
{
}
