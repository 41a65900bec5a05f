/*
 * Distance between two image points, kept together with both endpoint coordinates.
 */
namespace BRAVANIA.Vision.Models;

/// <summary>
/// 距离测量结果。
/// </summary>
public sealed class DistanceResult
{
    public double Distance { get; set; }

    public double StartX { get; set; }

    public double StartY { get; set; }

    public double EndX { get; set; }

    public double EndY { get; set; }
}
