/*
 * Contract for publishing display frames to event subscribers, with a current frame that may be
 * null.
 */
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Abstractions;

public interface IVisionDisplayService
{
    event EventHandler<VisionDisplayFrame>? FramePublished;

    VisionDisplayFrame? CurrentFrame { get; }

    Task PublishAsync(VisionDisplayFrame frame, CancellationToken ct = default);
}
