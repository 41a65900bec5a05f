/*
 * Contract for a vision algorithm that loads, saves, decodes and encodes CapturedImage values;
 * file access is asynchronous and cancellable, in-memory conversion is synchronous.
 */
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Abstractions;

public interface IImageCodec : IVisionAlgorithm
{
    Task<CapturedImage> LoadAsync(string path, CancellationToken cancellationToken = default);

    Task SaveAsync(
        CapturedImage image,
        string path,
        VisionImageFileFormat format = VisionImageFileFormat.Auto,
        CancellationToken cancellationToken = default);

    CapturedImage Decode(
        ReadOnlyMemory<byte> encodedData,
        VisionImageFileFormat format = VisionImageFileFormat.Auto);

    /// <summary>
    /// Unlike SaveAsync and Decode, format has no Auto default here.
    /// </summary>
    byte[] Encode(CapturedImage image, VisionImageFileFormat format);
}
