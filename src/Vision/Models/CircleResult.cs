/*
 * Circle fitted to a point set: center, radius, fit error and number of points used.
 */
namespace BRAVANIA.Vision.Models;

/// <summary>
/// 圆拟合结果。
/// </summary>
public sealed class CircleResult
{
    public double CenterX { get; set; }

    public double CenterY { get; set; }

    public double Radius { get; set; }

    public double Error { get; set; }

    public int PointCount { get; set; }
}
