namespace BRAVANIA.Motion.Models;

/// <summary>
/// 轨迹类型。
/// </summary>
public enum TrajectoryType
{
    /// <summary>
    /// The values are explicit so stored trajectory types keep their meaning.
    /// </summary>
    Line = 0,
    Arc = 1,
    Spiral = 2,
    Spline = 3,
    Custom = 4,
}

/// <summary>
/// 速度曲线类型。
/// </summary>
public enum VelocityProfileType
{
    Trapezoid = 0,
    SCurve = 1,
    Sinusoidal = 2,
}
