namespace BRAVANIA.Vision.Models;

/// <summary>
/// 图像坐标点。
/// </summary>
public readonly record struct VisionPoint(double X, double Y);
