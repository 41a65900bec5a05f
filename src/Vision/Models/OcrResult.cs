namespace BRAVANIA.Vision.Models;

/// <summary>
/// OCR 识别结果。Confidence 范围 0~1。
/// </summary>
public sealed class OcrResult
{
    public string Text { get; set; } = string.Empty;

    public double Confidence { get; set; }
}
