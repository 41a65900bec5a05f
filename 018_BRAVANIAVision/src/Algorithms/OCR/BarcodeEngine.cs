using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Algorithms.OCR
{
    /// <summary>
    /// 条码识别引擎（简单实现）
    /// 尚未接入真实条码识别，调用时返回 NotSupportedException
    /// </summary>
    public class SimpleBarcodeEngine : IBarcodeEngine
    {
        /// <summary>
        /// Parameters are stored but never read, because decoding is not implemented.
        /// </summary>
        private readonly Dictionary<string, object> _parameters = new();

        public Task<BarcodeResult> DecodeAsync(byte[] imageData, int width, int height,
            string[]? barcodeTypes = null)
        {
            // The failure is carried by the returned faulted task, not thrown synchronously, so
            // callers see it only when they await.
            return Task.FromException<BarcodeResult>(new NotSupportedException(
                "SimpleBarcodeEngine 尚未接入真实条码识别引擎，请配置 ZXingBarcodeEngine 或其他专业条码实现。"));
        }

        public Task<MultiBarcodeResult> DecodeMultipleAsync(byte[] imageData, int width, int height,
            string[]? barcodeTypes = null)
        {
            return Task.FromException<MultiBarcodeResult>(new NotSupportedException(
                "SimpleBarcodeEngine 尚未接入多条码识别实现，请配置真实条码引擎后再调用。"));
        }

        public void SetParameter(string key, object value)
        {
            _parameters[key] = value;
        }
    }

    /// <summary>
    /// ZXing.Net 条码识别引擎
    /// 尚未接入 ZXing.Net，调用时返回 NotSupportedException
    /// </summary>
    public class ZXingBarcodeEngine : IBarcodeEngine
    {
        /// <summary>
        /// Values are only recorded here; no decode path uses them.
        /// </summary>
        private readonly Dictionary<string, object> _parameters = new();

        public Task<BarcodeResult> DecodeAsync(byte[] imageData, int width, int height,
            string[]? barcodeTypes = null)
        {
            // This always faults. Awaiting it throws NotSupportedException.
            return Task.FromException<BarcodeResult>(new NotSupportedException(
                "ZXingBarcodeEngine 尚未接入 ZXing.Net，无法执行条码识别。"));
        }

        public Task<MultiBarcodeResult> DecodeMultipleAsync(byte[] imageData, int width, int height,
            string[]? barcodeTypes = null)
        {
            return Task.FromException<MultiBarcodeResult>(new NotSupportedException(
                "ZXingBarcodeEngine 尚未接入多条码识别实现，无法执行多条码识别。"));
        }

        public void SetParameter(string key, object value)
        {
            _parameters[key] = value;
        }

        /// <summary>
        /// 提取条码角点（ZXing.Net 格式）
        /// </summary>
        private List<(double x, double y)> ExtractCornerPoints(object resultPoints)
        {
            // 此处返回空列表作为占位
            return new List<(double, double)>();
        }
    }
}
