/*
 * Checks the managed preprocessor's gray conversion, threshold, blur and crop against hand-worked
 * pixel values on a 3×3 Gray8 image. It also checks the codec's PNG and BMP round trips.
 */
using BRAVANIA.Vision.Algorithms.ImageProcessing;
using BRAVANIA.Vision.Models;

namespace BRAVANIA.Tests.Vision;

public class ImageTests
{
    private static CapturedImage Gray3x3() => new()
    {
        Data = [0, 100, 200, 50, 150, 250, 10, 20, 30],
        Width = 3, Height = 3, Channels = 1, BitsPerPixel = 8, PixelFormat = VisionImagePixelFormat.Gray8
    };

    [Fact]
    public void PreprocessingGivesKnownPixels()
    {
        var pre = new ManagedImagePreprocessor();
        var rgb = new CapturedImage
        {
            Data = [255, 0, 0, 0, 255, 0, 0, 0, 255, 10, 20, 30],
            Width = 2, Height = 2, Channels = 3, BitsPerPixel = 8, PixelFormat = VisionImagePixelFormat.Rgb24
        };
        // The results fit 0.299R + 0.587G + 0.114B rounded: pure red gives 76, green 150, blue 29,
        // and (10, 20, 30) gives 18.
        Assert.Equal([76, 150, 29, 18], pre.ConvertPixelFormat(rgb, VisionImagePixelFormat.Gray8).Data);
        // Values at or above 100 become 255.
        Assert.Equal([0, 255, 255, 0, 255, 255, 0, 0, 0], pre.Threshold(Gray3x3(), 100).Data);
        // Radius 1 averages the in-bounds neighbours and truncates. The top-left corner averages
        // 0, 100, 50 and 150 to 75, and the centre averages all nine to 90. The bottom-left
        // averages 50, 150, 10 and 20 to 57.5, which becomes 57.
        Assert.Equal([75, 125, 175, 55, 90, 125, 57, 85, 112], pre.Blur(Gray3x3(), 1).Data);
        // The 5×5 rectangle at (1, 1) is clipped to the image, leaving 2×2.
        var crop = pre.Crop(Gray3x3(), new VisionRegion { Shape = VisionRegionShape.Rectangle, Bounds = new VisionRect(1, 1, 5, 5) });
        Assert.Equal((2, 2), (crop.Width, crop.Height));
        Assert.Equal([150, 250, 20, 30], crop.Data);
        Assert.Throws<NotSupportedException>(() => pre.Threshold(rgb, 100));
    }

    [Fact]
    public async Task PngAndBmpAreWrittenAndReadBack()
    {
        var codec = new ManagedImageCodec();
        var png = codec.Encode(Gray3x3(), VisionImageFileFormat.Png);
        Assert.Equal("PNG", System.Text.Encoding.ASCII.GetString(png, 1, 3));
        var decoded = codec.Decode(png);
        // Gray input comes back as Bgr24, with each value repeated in all three channels.
        Assert.Equal((3, 3, VisionImagePixelFormat.Bgr24), (decoded.Width, decoded.Height, decoded.PixelFormat));
        Assert.Equal(Gray3x3().Data.SelectMany(v => new[] { v, v, v }), decoded.Data);

        using var dir = new TempDir();
        var path = Path.Combine(dir.Path, "a.bmp");
        await codec.SaveAsync(Gray3x3(), path);
        var loaded = await codec.LoadAsync(path);
        Assert.Equal(path, loaded.SourcePath);
        Assert.Equal(decoded.Data, loaded.Data);
        // With no format argument, the .bmp path is written as BMP.
        Assert.Equal("BM", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(path), 0, 2));
    }
}
