/*
 * Ellipse fitted to a point set; because the axes are half-lengths, an ellipse 10 wide and 6 tall
 * gives MajorAxis 5, MinorAxis 3.
 */
namespace BRAVANIA.Vision.Models;

/// <summary>
/// 椭圆拟合结果。MajorAxis / MinorAxis 为半轴长，Angle 单位为弧度。
/// </summary>
public sealed class EllipseResult
{
    public double CenterX { get; set; }

    public double CenterY { get; set; }

    public double MajorAxis { get; set; }

    public double MinorAxis { get; set; }

    public double Angle { get; set; }

    public double Error { get; set; }

    public int PointCount { get; set; }
}
