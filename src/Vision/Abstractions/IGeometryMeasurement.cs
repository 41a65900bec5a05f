using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Abstractions;

/// <summary>
/// Geometry measurement on point sets; results carry angles in radians.
/// </summary>
public interface IGeometryMeasurement : IVisionAlgorithm
{
    LineResult FitLine(IReadOnlyList<VisionPoint> points);

    CircleResult FitCircle(IReadOnlyList<VisionPoint> points);

    DistanceResult MeasureDistance(VisionPoint start, VisionPoint end);
}
