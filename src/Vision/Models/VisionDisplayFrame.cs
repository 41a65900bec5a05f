/*
 * Bundles an image, its overlays and display settings for one named window.
 */
namespace BRAVANIA.Vision.Models;

/// <summary>
/// 发布到显示窗口的一帧图像及其覆盖物。
/// </summary>
public sealed class VisionDisplayFrame
{
    public string WindowName { get; set; } = string.Empty;

    /// <summary>
    /// Null when the frame carries overlays or settings without a new image.
    /// </summary>
    public CapturedImage? Image { get; set; }

    public bool FitToWindow { get; set; } = true;

    /// <summary>
    /// Set when the frame object is created, not when it is shown.
    /// </summary>
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.Now;

    public IReadOnlyList<VisionOverlayGraphic> Overlays { get; set; } = [];

    public IReadOnlyDictionary<string, object?> Metadata { get; set; } = new Dictionary<string, object?>();
}
