/*
 * All barcodes read in one pass; the list defaults to empty, not null.
 */
namespace BRAVANIA.Vision.Models;

/// <summary>
/// 多条码识别结果。
/// </summary>
public sealed class MultiBarcodeResult
{
    public List<BarcodeResult> Barcodes { get; set; } = new();
}
