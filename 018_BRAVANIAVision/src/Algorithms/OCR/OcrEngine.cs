using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Algorithms.OCR
{
    /// <summary>
    /// OCR 引擎（简单实现）
    /// 此处为框架结构，实际使用需要集成 Tesseract 或其他 OCR 库
    /// </summary>
    public class SimpleOcrEngine : IOcrEngine
    {
        /// <summary>
        /// Stored parameters have no effect, since recognition always fails.
        /// </summary>
        private readonly Dictionary<string, object> _parameters = new();

        public Task<OcrResult> RecognizeAsync(byte[] imageData, int width, int height, string language = "eng")
        {
            // The error is delivered through the task and surfaces when it is awaited.
            return Task.FromException<OcrResult>(new NotSupportedException(
                "SimpleOcrEngine 尚未接入真实 OCR 引擎，请配置 TesseractOcrEngine 或其他专业 OCR 实现。"));
        }

        public Task<List<OcrResult>> RecognizeMultiLineAsync(byte[] imageData, int width, int height,
            string language = "eng")
        {
            return Task.FromException<List<OcrResult>>(new NotSupportedException(
                "SimpleOcrEngine 尚未接入多行 OCR 实现，请配置真实 OCR 引擎后再调用。"));
        }

        public void SetParameter(string key, object value)
        {
            _parameters[key] = value;
        }
    }

    /// <summary>
    /// Tesseract OCR 引擎
    /// 尚未接入 Tesseract.Net，调用时返回 NotSupportedException
    /// </summary>
    public class TesseractOcrEngine : IOcrEngine
    {
        private readonly Dictionary<string, object> _parameters = new();
        /// <summary>
        /// The path is kept but never used by the recognition methods, which always fault.
        /// </summary>
        private readonly string _tessDataPath;

        public TesseractOcrEngine(string tessDataPath)
        {
            _tessDataPath = tessDataPath;
        }

        public Task<OcrResult> RecognizeAsync(byte[] imageData, int width, int height, string language = "eng")
        {
            // The call always faults, whatever the language or image passed in.
            return Task.FromException<OcrResult>(new NotSupportedException(
                "TesseractOcrEngine 尚未接入 Tesseract.Net 和语言数据，无法执行 OCR 识别。"));
        }

        public Task<List<OcrResult>> RecognizeMultiLineAsync(byte[] imageData, int width, int height,
            string language = "eng")
        {
            return Task.FromException<List<OcrResult>>(new NotSupportedException(
                "TesseractOcrEngine 尚未接入多行 OCR 实现，无法执行多行文本识别。"));
        }

        public void SetParameter(string key, object value)
        {
            _parameters[key] = value;
        }
    }
}
