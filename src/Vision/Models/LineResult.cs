/*
 * Line fitted to a point set, as a segment with endpoints, length and fit error; radians mean 90
 * degrees reads about 1.5708.
 */
namespace BRAVANIA.Vision.Models;

/// <summary>
/// 直线拟合结果。Angle 单位为弧度。
/// </summary>
public sealed class LineResult
{
    public double StartX { get; set; }

    public double StartY { get; set; }

    public double EndX { get; set; }

    public double EndY { get; set; }

    public double Angle { get; set; }

    public double Length { get; set; }

    public double Error { get; set; }

    public int PointCount { get; set; }
}
