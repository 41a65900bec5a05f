/*
 * Contract for a vision algorithm that finds an edge or a circle in a CapturedImage, each search
 * taking its own options type.
 */
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Abstractions;

public interface IImageGeometryDetector : IVisionAlgorithm
{
    Task<FindEdgeResult> FindEdgeAsync(
        CapturedImage image,
        FindEdgeOptions options,
        CancellationToken cancellationToken = default);

    Task<FindCircleResult> FindCircleAsync(
        CapturedImage image,
        FindCircleOptions options,
        CancellationToken cancellationToken = default);
}
