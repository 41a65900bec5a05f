namespace BRAVANIA.Vision.Models;

/// <summary>
/// 视觉结果封装，按照执行器-结果展示-数据反馈的解耦思路设计。
/// </summary>
public sealed class VisionResult
{
    /// <summary>
    /// 用于跨 UI / 算法 / 日志 / 数据库引用同一次结果。手动创建时也有默认值。
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    /// <summary>
    /// 给结果窗口标题使用，例如 PayoutCheck、VariationSim、CornerResult。
    /// 实际 VisionDisplayFrame 可通过 WindowName/WindowId 再细分具体窗口。
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// State and IsOk are set independently. Nothing here keeps them consistent.
    /// </summary>
    public VisionResultState State { get; set; }

    public bool IsOk { get; set; }

    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// Set when the object is constructed, not when the result was produced, unless it is
    /// overwritten.
    /// </summary>
    public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.Now;

    public TimeSpan Elapsed { get; set; }

    /// <summary>
    /// 结果图像。
    /// </summary>
    public CapturedImage? Image { get; set; }

    /// <summary>
    /// 是否允许渲染层按窗口大小自动缩放。查看大图时应关闭，保持原始分辨率。
    /// </summary>
    public bool FitToWindow { get; set; } = true;

    /// <summary>
    /// 图像渲染覆盖物列表。不同功能（序列号识别、葛标识别、圆角、亮点、角度等）
    /// 都把自己的结果图形对象转换成 VisionOverlayGraphic 后放在这里。
    /// </summary>
    public IReadOnlyList<VisionOverlayGraphic> Overlays { get; set; } = [];

    /// <summary>
    /// 数据反馈列表，例如 OCR 文本、比较结论、置信度、匹配目标等。
    /// RichTextBox 和 ListView 都读取这里，保持解耦。
    /// </summary>
    public IReadOnlyList<VisionResultItem> Items { get; set; } = [];

    /// <summary>
    /// 自定义额外数据，例如 RecordId、StepName、PropertyName、SourceStep。
    /// </summary>
    public IReadOnlyDictionary<string, object?> Metadata { get; set; } = new Dictionary<string, object?>();

    /// <summary>
    /// 结果区域列表，例如检测到的角点区域。
    /// </summary>
    public IReadOnlyList<VisionRegion> Regions { get; set; } = [];

    /// <summary>
    /// 从显示帧快速构建简单结果包，通常用于“查看大图”。
    /// </summary>
    public static VisionResult FromDisplayFrame(VisionDisplayFrame frame)
    {
        ArgumentNullException.ThrowIfNull(frame);

        // Overlays and Metadata are assigned by reference, so later changes to the frame's
        // collections show up here. Items and Regions stay empty, and Elapsed stays zero.
        return new VisionResult
        {
            Name = frame.WindowName,
            State = VisionResultState.Completed,
            IsOk = true,
            Image = frame.Image,
            FitToWindow = frame.FitToWindow,
            Timestamp = frame.Timestamp,
            Overlays = frame.Overlays,
            Metadata = frame.Metadata
        };
    }
}
