/*
 * String identifiers for ten barcode and 2D symbologies; every value is spelled exactly like its
 * constant name, in upper case with underscores.
 */
namespace BRAVANIA.Vision.Algorithms.OCR;

public static class BarcodeTypes
{
    public const string QR_CODE = "QR_CODE";
    public const string DATA_MATRIX = "DATA_MATRIX";
    public const string CODE_128 = "CODE_128";
    public const string CODE_39 = "CODE_39";
    public const string EAN_13 = "EAN_13";
    public const string EAN_8 = "EAN_8";
    public const string UPC_A = "UPC_A";
    public const string UPC_E = "UPC_E";
    public const string PDF_417 = "PDF_417";
    public const string AZTEC = "AZTEC";
}
