using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Algorithms.OCR;

/// <summary>
/// 바코드/QR코드 인식 엔진
/// </summary>
public interface IBarcodeEngine
{
    /// <summary>
    /// 바코드 디코딩
    /// </summary>
    /// <param name="imageData">이미지 데이터 (그레이스케일 바이트 배열)</param>
    /// <param name="width">이미지 너비</param>
    /// <param name="height">이미지 높이</param>
    /// <param name="barcodeTypes">인식할 바코드 타입 목록 (null이면 모두 인식)</param>
    /// <returns>바코드 인식 결과</returns>
    Task<BarcodeResult> DecodeAsync(
        byte[] imageData,
        int width,
        int height,
        string[]? barcodeTypes = null);
    
    /// <summary>
    /// 여러 바코드 디코딩
    /// </summary>
    Task<MultiBarcodeResult> DecodeMultipleAsync(
        byte[] imageData,
        int width,
        int height,
        string[]? barcodeTypes = null);
    
    /// <summary>
    /// 바코드 엔진 파라미터 설정
    /// </summary>
    void SetParameter(string key, object value);
}
