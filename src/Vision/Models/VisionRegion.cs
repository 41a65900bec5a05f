/*
 * A mutable image region with a shape, axis-aligned bounds, optional outline points, a label and a
 * rotation. Its strings and point list default to empty rather than null.
 */
namespace BRAVANIA.Vision.Models;

/// <summary>
/// 图像区域，通常表示 ROI、匹配目标、识别区域或检查区域。
/// </summary>
public sealed class VisionRegion
{
    public string Id { get; set; } = string.Empty;

    public VisionRegionShape Shape { get; set; }

    public VisionRect Bounds { get; set; }

    public IReadOnlyList<VisionPoint> Points { get; set; } = [];

    public string Label { get; set; } = string.Empty;

    public double AngleInDegrees { get; set; }
}
