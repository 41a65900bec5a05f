namespace BRAVANIA.Vision.Models;

/// <summary>
/// 坐标转换结果。
/// </summary>
public sealed class CoordinateTransformResult
{
}
