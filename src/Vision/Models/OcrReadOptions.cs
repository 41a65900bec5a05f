namespace BRAVANIA.Vision.Models;

/// <summary>
/// OCR 读取选项。
/// </summary>
public sealed class OcrReadOptions
{
}
