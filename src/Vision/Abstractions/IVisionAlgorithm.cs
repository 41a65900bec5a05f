/*
 * Defines the descriptor shared by algorithm contracts deriving from IVisionAlgorithm, and a
 * calibration contract that extends it.
 */
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Abstractions;

public interface IVisionAlgorithm
{
    VisionAlgorithmDescriptor Descriptor { get; }
}

public interface IVisionCalibrationAlgorithm : IVisionAlgorithm
{
    NPointCalibrationResult Calibrate(NPointCalibrationOptions options);

    /// <summary>
    /// Takes the result Calibrate returns, so calibration comes first; direction is a plain string.
    /// </summary>
    CoordinateTransformResult Transform(
        NPointCalibrationResult calibration,
        VisionPoint point,
        string direction);

    OffsetCalculationResult CalculateOffset(
        VisionPoint currentPoint,
        double currentAngleInDegrees,
        VisionPoint targetPoint,
        double targetAngleInDegrees);
}
