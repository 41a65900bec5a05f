namespace BRAVANIA.Vision.Models;

/// <summary>
/// N 点标定选项。
/// </summary>
public sealed class NPointCalibrationOptions
{
}
