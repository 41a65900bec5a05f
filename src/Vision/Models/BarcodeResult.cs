namespace BRAVANIA.Vision.Models;

/// <summary>
/// 条码识别结果。Format 为 BarcodeTypes 中的名称，CornerPoints 为条码角点。
/// </summary>
public sealed class BarcodeResult
{
    public string Text { get; set; } = string.Empty;

    public string Format { get; set; } = string.Empty;

    public List<(double x, double y)> CornerPoints { get; set; } = new();
}
