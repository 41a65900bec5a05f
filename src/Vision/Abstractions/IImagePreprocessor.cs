/*
 * Contract for a vision algorithm whose synchronous operations each take a CapturedImage and
 * return a CapturedImage, so calls can be chained.
 */
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Vision.Abstractions;

public interface IImagePreprocessor : IVisionAlgorithm
{
    CapturedImage ConvertPixelFormat(CapturedImage image, VisionImagePixelFormat pixelFormat);
    CapturedImage Threshold(CapturedImage image, double threshold, double maxValue = 255.0);
    CapturedImage Blur(CapturedImage image, double radiusInPixels);
    CapturedImage Crop(CapturedImage image, VisionRegion region);
}
