namespace BRAVANIA.Vision.Models;

/// <summary>
/// 图像覆盖物。
/// </summary>
public sealed class VisionOverlayGraphic
{
}
