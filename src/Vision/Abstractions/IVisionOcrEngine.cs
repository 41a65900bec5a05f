/*
 * Vision-algorithm extension that reads text from a captured image into a read-only list of
 * results.
 */
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Abstractions;

public interface IVisionOcrEngine : IVisionAlgorithm
{
    Task<IReadOnlyList<OcrResult>> RecognizeAsync(CapturedImage image, OcrReadOptions options, CancellationToken cancellationToken = default);
}
