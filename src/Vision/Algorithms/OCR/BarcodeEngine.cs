/*
 * Two IBarcodeEngine implementations are defined here. SimpleBarcodeEngine answers every decode
 * call with a faulted task. ZXingBarcodeEngine wraps the grayscale buffer in a ZXing luminance
 * source and builds a reader limited to the requested formats. It then decodes on the thread pool
 * and maps each ZXing result to a BarcodeResult with text, format name and corner points. Both
 * engines keep SetParameter values in a private dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// 从灰度字节数组构造亮度源，交给 ZXing.Net 识别；未识别到条码时返回 Text 为空的结果
    /// </summary>
    public class ZXingBarcodeEngine : IBarcodeEngine
    {
        /// <summary>
        /// Values are only recorded here; no decode path uses them.
        /// </summary>
        private readonly Dictionary<string, object> _parameters = new();

        /// <summary>
        /// Each call builds a fresh reader and source, so concurrent calls share no ZXing state. A
        /// null result from Decode becomes a default BarcodeResult rather than null.
        /// </summary>
        public Task<BarcodeResult> DecodeAsync(byte[] imageData, int width, int height,
            string[]? barcodeTypes = null)
        {
            // The work runs inside Task.Run, so exceptions from parsing format names or from ZXing
            // reach the caller only as a faulted task when it is awaited.
            return Task.Run(() =>
            {
                var result = CreateReader(barcodeTypes).Decode(CreateSource(imageData, width, height));
                return result == null ? new BarcodeResult() : ToBarcodeResult(result);
            });
        }

        public Task<MultiBarcodeResult> DecodeMultipleAsync(byte[] imageData, int width, int height,
            string[]? barcodeTypes = null)
        {
            return Task.Run(() =>
            {
                var results = CreateReader(barcodeTypes).DecodeMultiple(CreateSource(imageData, width, height));
                var multi = new MultiBarcodeResult();
                // DecodeMultiple can return null; the empty-array fallback turns that into a
                // MultiBarcodeResult with no entries.
                foreach (var result in results ?? Array.Empty<ZXing.Result>())
                    multi.Barcodes.Add(ToBarcodeResult(result));
                return multi;
            });
        }

        /// <summary>
        /// Gray8 makes ZXing read one byte per pixel, so imageData is expected row-major with width
        /// * height bytes.
        /// </summary>
        private static ZXing.LuminanceSource CreateSource(byte[] imageData, int width, int height)
            => new ZXing.RGBLuminanceSource(imageData, width, height, ZXing.RGBLuminanceSource.BitmapFormat.Gray8);

        /// <summary>
        /// barcodeTypes holds BarcodeTypes names, which are ZXing.BarcodeFormat names; null or empty means all.
        /// </summary>
        private static ZXing.BarcodeReaderGeneric CreateReader(string[]? barcodeTypes)
        {
            var reader = new ZXing.BarcodeReaderGeneric();
            if (barcodeTypes is { Length: > 0 })
            {
                // With ignoreCase, a name such as "qr_code" parses to QR_CODE. An unknown name
                // throws ArgumentException and fails the whole call.
                reader.Options.PossibleFormats = barcodeTypes
                    .Select(type => Enum.Parse<ZXing.BarcodeFormat>(type, ignoreCase: true))
                    .ToList();
            }
            return reader;
        }

        /// <summary>
        /// Format is the enum name, the same spelling CreateReader parses, so a result's Format can
        /// be passed back as a barcode type.
        /// </summary>
        private BarcodeResult ToBarcodeResult(ZXing.Result result) => new()
        {
            Text = result.Text,
            Format = result.BarcodeFormat.ToString(),
            CornerPoints = ExtractCornerPoints(result.ResultPoints)
        };

        public void SetParameter(string key, object value)
        {
            _parameters[key] = value;
        }

        /// <summary>
        /// 提取条码角点（ZXing.Net 格式）
        /// </summary>
        private List<(double x, double y)> ExtractCornerPoints(object resultPoints)
        {
            var points = new List<(double, double)>();
            // The points arrive as object, so anything that is not a ResultPoint array, including
            // null, yields an empty list. Null entries inside the array are skipped.
            if (resultPoints is ZXing.ResultPoint[] array)
            {
                foreach (var point in array)
                {
                    if (point != null)
                        points.Add((point.X, point.Y));
                }
            }
            return points;
        }
    }
}
