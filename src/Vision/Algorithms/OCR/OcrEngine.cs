/*
 * Two IOcrEngine implementations are defined here. SimpleOcrEngine fails every call through its
 * task. TesseractOcrEngine writes the gray buffer to a temporary PGM file and runs the tesseract
 * command line with TSV output. It then groups the word rows into one OcrResult per text line and
 * deletes the file. RecognizeAsync builds on RecognizeMultiLineAsync by joining its lines, and
 * stored parameters are forwarded as -c options on every later call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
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
    /// 调用 tesseract 命令行（tessDataPath 非空时作为 --tessdata-dir），参数经 -c key=value 传入
    /// </summary>
    public class TesseractOcrEngine : IOcrEngine
    {
        private readonly Dictionary<string, object> _parameters = new();
        private readonly string _tessDataPath;

        /// <summary>
        /// A null or blank path leaves out the --tessdata-dir flag entirely.
        /// </summary>
        public TesseractOcrEngine(string tessDataPath)
        {
            _tessDataPath = tessDataPath;
        }

        public async Task<OcrResult> RecognizeAsync(byte[] imageData, int width, int height, string language = "eng")
        {
            // Confidence is the plain mean of the line confidences, not weighted by word count, so
            // lines at 0.9 and 0.7 give 0.8. No lines gives empty text and 0.
            var lines = await RecognizeMultiLineAsync(imageData, width, height, language);
            return new OcrResult
            {
                Text = string.Join("\n", lines.Select(line => line.Text)),
                Confidence = lines.Count == 0 ? 0 : lines.Average(line => line.Confidence)
            };
        }

        /// <summary>
        /// 每行一个结果；Confidence 为该行单词置信度的平均值（0~1）
        /// </summary>
        public async Task<List<OcrResult>> RecognizeMultiLineAsync(byte[] imageData, int width, int height,
            string language = "eng")
        {
            // The gray bytes are written as a binary PGM, which tesseract reads directly.
            var imagePath = Path.Combine(Path.GetTempPath(), $"bravania-ocr-{Guid.NewGuid():N}.pgm");
            // Example: a 640x480 buffer gets the header "P5\n640 480\n255\n", which is binary gray
            // with a maximum value of 255.
            var header = Encoding.ASCII.GetBytes($"P5\n{width} {height}\n255\n");
            // Only the first width * height bytes are written, so trailing bytes beyond one byte
            // per pixel are ignored.
            await File.WriteAllBytesAsync(imagePath, header.Concat(imageData.Take(width * height)).ToArray());
            try
            {
                var startInfo = new ProcessStartInfo("tesseract")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                };
                startInfo.ArgumentList.Add(imagePath);
                // The output base "stdout" makes tesseract print to standard output instead of a
                // file. The trailing tsv config selects the tab-separated layout that
                // ParseTsvLines reads.
                startInfo.ArgumentList.Add("stdout");
                if (!string.IsNullOrWhiteSpace(_tessDataPath))
                {
                    startInfo.ArgumentList.Add("--tessdata-dir");
                    startInfo.ArgumentList.Add(_tessDataPath);
                }
                startInfo.ArgumentList.Add("-l");
                startInfo.ArgumentList.Add(language);
                foreach (var parameter in _parameters)
                {
                    startInfo.ArgumentList.Add("-c");
                    startInfo.ArgumentList.Add($"{parameter.Key}={parameter.Value}");
                }
                startInfo.ArgumentList.Add("tsv");

                using var process = System.Diagnostics.Process.Start(startInfo)!;
                // Both streams are read before waiting for exit, so a full output or error pipe
                // cannot stall the process.
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                await process.WaitForExitAsync();
                // A non-zero exit throws with the trimmed error text, and the finally block still
                // removes the temporary file.
                if (process.ExitCode != 0)
                    throw new InvalidOperationException($"tesseract 退出码 {process.ExitCode}: {(await error).Trim()}");
                return ParseTsvLines(await output);
            }
            finally
            {
                File.Delete(imagePath);
            }
        }

        /// <summary>
        /// TSV 列: level page block par line word left top width height conf text；单词行 level 为 5
        /// </summary>
        private static List<OcrResult> ParseTsvLines(string tsv)
        {
            // Skip(1) drops the header row, and TrimEnd handles CRLF output. Only level-5 word
            // rows with visible text are kept. They are keyed by block, paragraph and line, so
            // equal line numbers in different blocks stay apart.
            var words = tsv.Split('\n')
                .Skip(1)
                .Select(row => row.TrimEnd('\r').Split('\t'))
                .Where(cols => cols.Length >= 12 && cols[0] == "5" && !string.IsNullOrWhiteSpace(cols[11]))
                .Select(cols => (Line: $"{cols[2]}/{cols[3]}/{cols[4]}", Text: cols[11].Trim(),
                    Conf: double.Parse(cols[10], CultureInfo.InvariantCulture)));
            // GroupBy keeps lines in the order of their first word. Tesseract confidences run from
            // 0 to 100, so words at 90 and 80 give 0.85.
            return words
                .GroupBy(word => word.Line)
                .Select(line => new OcrResult
                {
                    Text = string.Join(" ", line.Select(word => word.Text)),
                    Confidence = line.Average(word => word.Conf) / 100.0
                })
                .ToList();
        }

        public void SetParameter(string key, object value)
        {
            _parameters[key] = value;
        }
    }
}
