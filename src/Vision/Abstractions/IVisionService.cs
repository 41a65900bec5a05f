/*
 * Captures images by camera id and inspects them by recipe id; the image passes between the two
 * calls as an untyped object.
 */
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Abstractions;

public interface IVisionService
{
    Task<object> CaptureAsync(string cameraId, CancellationToken ct = default);
    Task<VisionResult> InspectAsync(string recipeId, object image, CancellationToken ct = default);
    
    IReadOnlyList<string> GetCameraIds();
    IReadOnlyList<string> GetRecipeIds();
}
