namespace BRAVANIA.Vision.Models;

/// <summary>
/// 图像坐标矩形。坐标原点位于左上角，X 向右增加，Y 向下增加。
/// </summary>
public readonly record struct VisionRect(double X, double Y, double Width, double Height)
{
    public double Right => X + Width;

    public double Bottom => Y + Height;

    /// <summary>
    /// For X=10, Y=20, Width=4, Height=6 the center is (12, 23).
    /// </summary>
    public VisionPoint Center => new(X + Width / 2d, Y + Height / 2d);
}

/// <summary>
/// 旋转矩形。
/// </summary>
public readonly record struct VisionRotatedRect(VisionPoint Center, double Width, double Height, double AngleInDegrees);

/// <summary>
/// 圆形几何。
/// </summary>
public readonly record struct VisionCircle(VisionPoint Center, double Radius);

/// <summary>
/// 线段几何。角度指从 Start 到 End 的方向，单位为度，正方向受图像坐标 Y 轴向下影响。
/// </summary>
public readonly record struct VisionLine(VisionPoint Start, VisionPoint End)
{
    public VisionPoint Center => new((Start.X + End.X) / 2d, (Start.Y + End.Y) / 2d);

    /// <summary>
    /// Distance between the end points. A zero-length line gives 0, and its angle is 0.
    /// </summary>
    public double Length => Math.Sqrt(Math.Pow(End.X - Start.X, 2) + Math.Pow(End.Y - Start.Y, 2));

    /// <summary>
    /// Atan2 gives a value in (-180, 180]. Because Y grows downward, a positive angle turns
    /// clockwise on screen: Start (0,0) to End (0,10) gives 90.
    /// </summary>
    public double AngleInDegrees => Math.Atan2(End.Y - Start.Y, End.X - Start.X) * 180d / Math.PI;
}
