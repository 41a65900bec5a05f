/*
 * One row of result data: name, kind, pass flag, score, position and bounds, plus free-form Values
 * and an OverlayId that links it to an overlay graphic. Each new item gets a fresh 32-digit hex
 * GUID as its Id.
 */
namespace BRAVANIA.Vision.Models;

/// <summary>
/// 结果列表项：可以同时用于 RichTextBox 输出和 ListView 表格展示。
/// </summary>
public sealed class VisionResultItem
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    public string Name { get; set; } = string.Empty;

    public VisionResultItemKind Kind { get; set; }

    /// <summary>
    /// Items start as passing, so a failure has to be set explicitly.
    /// </summary>
    public bool IsOk { get; set; } = true;

    public string Label { get; set; } = string.Empty;

    public string Unit { get; set; } = string.Empty;

    public double Score { get; set; }

    public string Message { get; set; } = string.Empty;

    public VisionPoint Position { get; set; }

    public VisionRect Bounds { get; set; }

    /// <summary>
    /// 建议通过该字段绑定地图坐标、角点索引、来源步骤或自定义业务数据。
    /// </summary>
    public IReadOnlyDictionary<string, object?> Values { get; set; } = new Dictionary<string, object?>();

    /// <summary>
    /// 该列表项对应的图像覆盖物 Id，方便点击一行后在图像面板中高亮对应图形。
    /// </summary>
    public string OverlayId { get; set; } = string.Empty;
}
