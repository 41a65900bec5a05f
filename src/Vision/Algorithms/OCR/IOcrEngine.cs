using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Algorithms.OCR;

/// <summary>
/// OCR(광학 문자 인식) 엔진
/// </summary>
public interface IOcrEngine
{
    /// <summary>
    /// 이미지에서 텍스트 인식
    /// </summary>
    /// <param name="imageData">이미지 데이터 (그레이스케일 바이트 배열)</param>
    /// <param name="width">이미지 너비</param>
    /// <param name="height">이미지 높이</param>
    /// <param name="language">인식 언어 (예: "eng", "kor", "kor+eng")</param>
    /// <returns>인식된 텍스트</returns>
    Task<OcrResult> RecognizeAsync(
        byte[] imageData,
        int width,
        int height,
        string language = "eng");
    
    /// <summary>
    /// 여러 줄 텍스트 인식
    /// </summary>
    Task<List<OcrResult>> RecognizeMultiLineAsync(
        byte[] imageData,
        int width,
        int height,
        string language = "eng");
    
    /// <summary>
    /// OCR 엔진 파라미터 설정
    /// </summary>
    void SetParameter(string key, object value);
}
