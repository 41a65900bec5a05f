/*
 * Converts between encoded image files or byte buffers and CapturedImage pixel buffers through
 * System.Drawing bitmaps, and runs simple pixel operations on those buffers in managed code.
 * ManagedImageCodec decodes every input into tightly packed 24-bit BGR rows by redrawing it into a
 * Format24bppRgb bitmap and copying row by row. Encoding reverses this: gray, RGB, BGRA or RGBA
 * rows are expanded to BGR before saving. ManagedImagePreprocessor works on the same packed
 * row-major buffers, and its threshold and blur need Gray8 input, so colour images go through
 * ConvertPixelFormat first. Each preprocessor call builds a new CapturedImage and leaves its input
 * unchanged.
 */
namespace BRAVANIA.Vision.Algorithms.ImageProcessing;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using BRAVANIA.Vision.Abstractions;
using BRAVANIA.Vision.Models;

public sealed class ManagedImageCodec : IImageCodec
{
    /// <summary>
    /// The Formats entry lists the four file types that ResolveImageFormat can map a request to.
    /// </summary>
    public VisionAlgorithmDescriptor Descriptor { get; } = new()
    {
        Id = "managed-image-codec",
        Name = "Managed Image Codec",
        Provider = "BRAVANIA",
        Capabilities = VisionAlgorithmCapability.ImageCodec,
        Metadata = new Dictionary<string, string>
        {
            ["Engine"] = "System.Drawing",
            ["Formats"] = "bmp,jpeg,png,tiff"
        }
    };

    /// <summary>
    /// Runs synchronously and returns an already completed task, so cancellation is checked only
    /// once, before the file is opened.
    /// </summary>
    public Task<CapturedImage> LoadAsync(string path, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentException("Image path cannot be empty.", nameof(path));
        }

        cancellationToken.ThrowIfCancellationRequested();
        // The bitmap can be disposed when the method ends because FromBitmap has already copied
        // its pixels into a new managed array.
        using var bitmap = new Bitmap(path);
        var image = FromBitmap(bitmap);
        image.SourcePath = path;
        return Task.FromResult(image);
    }

    /// <summary>
    /// With Auto, the file type comes from the path extension through ResolveImageFormat; like
    /// LoadAsync, the work is synchronous and the task is already complete when returned.
    /// </summary>
    public Task SaveAsync(CapturedImage image, string path, VisionImageFileFormat format = VisionImageFileFormat.Auto, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(image);
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentException("Image path cannot be empty.", nameof(path));
        }

        cancellationToken.ThrowIfCancellationRequested();
        using var bitmap = ToBitmap(image);
        bitmap.Save(path, ResolveImageFormat(format, path));
        return Task.CompletedTask;
    }

    public CapturedImage Decode(ReadOnlyMemory<byte> encodedData, VisionImageFileFormat format = VisionImageFileFormat.Auto)
    {
        if (encodedData.IsEmpty)
        {
            throw new ArgumentException("Encoded image data cannot be empty.", nameof(encodedData));
        }

        // Declaration order matters: using disposes the bitmap before the stream, and GDI+ needs
        // the stream to stay open for as long as the bitmap reads from it.
        using var stream = new MemoryStream(encodedData.ToArray(), writable: false);
        using var bitmap = new Bitmap(stream);
        return FromBitmap(bitmap);
    }

    /// <summary>
    /// No path is passed on, so Auto resolves to PNG here.
    /// </summary>
    public byte[] Encode(CapturedImage image, VisionImageFileFormat format)
    {
        ArgumentNullException.ThrowIfNull(image);
        using var bitmap = ToBitmap(image);
        using var stream = new MemoryStream();
        bitmap.Save(stream, ResolveImageFormat(format, null));
        return stream.ToArray();
    }

    /// <summary>
    /// Drawing the source into a fresh 24bpp bitmap turns any input pixel format, indexed or 32-bit
    /// included, into one layout, which GDI+ stores as blue, green, red despite the name
    /// Format24bppRgb. Passing the rectangle fixes the drawn size to the pixel dimensions, so a
    /// source with a different resolution setting is not rescaled.
    /// </summary>
    private static CapturedImage FromBitmap(Bitmap bitmap)
    {
        var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
        using var clone = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format24bppRgb);
        using (var graphics = Graphics.FromImage(clone))
        {
            graphics.DrawImage(bitmap, rect);
        }

        var data = clone.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
        try
        {
            // LockBits rows are padded to a multiple of 4 bytes in Stride, so each row is copied
            // on its own into the packed array. Example: a 5-pixel-wide image has 15 data bytes
            // per row but a stride of 16, and row y lands at y*15 in the output.
            var bytes = new byte[clone.Width * clone.Height * 3];
            for (var y = 0; y < clone.Height; y++)
            {
                Marshal.Copy(data.Scan0 + (y * data.Stride), bytes, y * clone.Width * 3, clone.Width * 3);
            }

            // BitsPerPixel here means bits per channel, which is how EnsureSupported and Crop read
            // it; the timestamp is the local time of decoding.
            return new CapturedImage
            {
                Data = bytes,
                Width = clone.Width,
                Height = clone.Height,
                Channels = 3,
                BitsPerPixel = 8,
                PixelFormat = VisionImagePixelFormat.Bgr24,
                Timestamp = DateTime.Now
            };
        }
        finally
        {
            clone.UnlockBits(data);
        }
    }

    /// <summary>
    /// Returns a bitmap that the caller owns and disposes. Each row is built in one reusable line
    /// buffer of Width*3 bytes and then copied to its padded start at y*Stride.
    /// </summary>
    private static Bitmap ToBitmap(CapturedImage image)
    {
        EnsureSupported(image);
        var bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb);
        var rect = new Rectangle(0, 0, image.Width, image.Height);
        var data = bitmap.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
        try
        {
            var bgrLine = new byte[image.Width * 3];
            for (var y = 0; y < image.Height; y++)
            {
                FillBgrRow(image, y, bgrLine);
                Marshal.Copy(bgrLine, 0, data.Scan0 + (y * data.Stride), bgrLine.Length);
            }
        }
        finally
        {
            bitmap.UnlockBits(data);
        }

        return bitmap;
    }

    /// <summary>
    /// The row offset assumes tightly packed source rows of Width*Channels bytes, one byte per
    /// channel. Example: an Rgba32 image 10 pixels wide with 4 channels starts row 2 at byte 2*10*4
    /// = 80. ToBitmap, the only caller, runs EnsureSupported first, so no format outside this
    /// switch arrives here.
    /// </summary>
    private static void FillBgrRow(CapturedImage image, int y, byte[] target)
    {
        var offset = y * image.Width * Math.Max(1, image.Channels);
        switch (image.PixelFormat)
        {
            case VisionImagePixelFormat.Gray8:
                for (var x = 0; x < image.Width; x++)
                {
                    var value = image.Data[offset + x];
                    target[(x * 3)] = value;
                    target[(x * 3) + 1] = value;
                    target[(x * 3) + 2] = value;
                }

                break;
            case VisionImagePixelFormat.Bgr24:
                // Bgr24 rows already match the bitmap layout and are copied whole.
                Buffer.BlockCopy(image.Data, offset, target, 0, target.Length);
                break;
            case VisionImagePixelFormat.Rgb24:
                for (var x = 0; x < image.Width; x++)
                {
                    var source = offset + (x * 3);
                    target[(x * 3)] = image.Data[source + 2];
                    target[(x * 3) + 1] = image.Data[source + 1];
                    target[(x * 3) + 2] = image.Data[source];
                }

                break;
            case VisionImagePixelFormat.Bgra32:
            case VisionImagePixelFormat.Rgba32:
                // Both 4-byte layouts share one loop; the alpha byte at index 3 is dropped, and
                // for RGBA bytes 0 and 2 swap places to give BGR order.
                var swapRedBlue = image.PixelFormat == VisionImagePixelFormat.Rgba32;
                for (var x = 0; x < image.Width; x++)
                {
                    var source = offset + (x * 4);
                    target[(x * 3)] = swapRedBlue ? image.Data[source + 2] : image.Data[source];
                    target[(x * 3) + 1] = image.Data[source + 1];
                    target[(x * 3) + 2] = swapRedBlue ? image.Data[source] : image.Data[source + 2];
                }

                break;
        }
    }

    private static void EnsureSupported(CapturedImage image)
    {
        if (!image.HasData)
        {
            throw new ArgumentException("Image has no pixel data.", nameof(image));
        }

        // Every accepted format must report 8 bits per channel, because FillBgrRow reads exactly
        // one byte per channel.
        var supported = image.BitsPerPixel == 8 && image.PixelFormat is
            VisionImagePixelFormat.Gray8 or
            VisionImagePixelFormat.Bgr24 or
            VisionImagePixelFormat.Rgb24 or
            VisionImagePixelFormat.Bgra32 or
            VisionImagePixelFormat.Rgba32;
        if (!supported)
        {
            throw new NotSupportedException($"Managed image codec does not support {image.PixelFormat}/{image.BitsPerPixel}bpp.");
        }
    }

    /// <summary>
    /// An explicit format wins over the extension; only Auto with a non-blank path looks at the
    /// extension, and any extension not listed falls back to PNG. Example: Auto with "shot.JPG"
    /// lowercases to ".jpg" and saves JPEG, while Auto with "shot.gif" writes PNG data under that
    /// name.
    /// </summary>
    private static ImageFormat ResolveImageFormat(VisionImageFileFormat format, string? path)
    {
        if (format == VisionImageFileFormat.Auto && !string.IsNullOrWhiteSpace(path))
        {
            format = Path.GetExtension(path).ToLowerInvariant() switch
            {
                ".bmp" => VisionImageFileFormat.Bmp,
                ".jpg" or ".jpeg" => VisionImageFileFormat.Jpeg,
                ".tif" or ".tiff" => VisionImageFileFormat.Tiff,
                _ => VisionImageFileFormat.Png
            };
        }

        return format switch
        {
            VisionImageFileFormat.Bmp => ImageFormat.Bmp,
            VisionImageFileFormat.Jpeg => ImageFormat.Jpeg,
            VisionImageFileFormat.Tiff => ImageFormat.Tiff,
            VisionImageFileFormat.Auto or VisionImageFileFormat.Png => ImageFormat.Png,
            _ => throw new NotSupportedException($"Image file format {format} is not supported by managed codec.")
        };
    }
}

public sealed class ManagedImagePreprocessor : IImagePreprocessor
{
    public VisionAlgorithmDescriptor Descriptor { get; } = new()
    {
        Id = "managed-image-preprocessor",
        Name = "Managed Image Preprocessor",
        Provider = "BRAVANIA",
        Capabilities = VisionAlgorithmCapability.ImagePreprocessing,
        Metadata = new Dictionary<string, string>
        {
            ["Engine"] = "Managed"
        }
    };

    /// <summary>
    /// Only two requests succeed: asking for the image's current format, which returns a copy, and
    /// turning 8-bit input with three or more channels into Gray8. Every other pair throws
    /// NotSupportedException.
    /// </summary>
    public CapturedImage ConvertPixelFormat(CapturedImage image, VisionImagePixelFormat pixelFormat)
    {
        ArgumentNullException.ThrowIfNull(image);
        if (image.PixelFormat == pixelFormat)
        {
            return Clone(image);
        }

        if (pixelFormat == VisionImagePixelFormat.Gray8 && image.BitsPerPixel == 8 && image.Channels >= 3)
        {
            return ConvertRgbLikeToGray8(image);
        }

        throw new NotSupportedException($"Managed conversion from {image.PixelFormat} to {pixelFormat} is not supported.");
    }

    /// <summary>
    /// Pixels at or above the clamped threshold become the clamped maxValue and the rest become 0.
    /// Example: threshold 127.6 is cast down to 127, so with the default maxValue a pixel of 127
    /// becomes 255 and one of 126 becomes 0.
    /// </summary>
    public CapturedImage Threshold(CapturedImage image, double threshold, double maxValue = 255)
    {
        ArgumentNullException.ThrowIfNull(image);
        EnsureGray8(image);
        var result = CloneMetadata(image);
        result.PixelFormat = VisionImagePixelFormat.Gray8;
        result.Channels = 1;
        result.BitsPerPixel = 8;
        result.Data = new byte[image.Data.Length];
        var low = (byte)Math.Clamp(threshold, 0, 255);
        var high = (byte)Math.Clamp(maxValue, 0, 255);
        for (var i = 0; i < image.Data.Length; i++)
        {
            result.Data[i] = image.Data[i] >= low ? high : (byte)0;
        }

        return result;
    }

    /// <summary>
    /// Box blur: each output pixel is the mean of the (2r+1) by (2r+1) window, clipped at the image
    /// edges, so border pixels average fewer samples instead of using padding. Example: radius 1
    /// averages 4 pixels at a corner and 9 inside. The radius is rounded, so values up to 0.5 and
    /// negatives return an unchanged copy. Cost grows with the square of the radius.
    /// </summary>
    public CapturedImage Blur(CapturedImage image, double radiusInPixels)
    {
        ArgumentNullException.ThrowIfNull(image);
        EnsureGray8(image);
        var radius = Math.Max(0, (int)Math.Round(radiusInPixels));
        if (radius == 0)
        {
            return Clone(image);
        }

        var result = CloneMetadata(image);
        result.Data = new byte[image.Data.Length];
        for (var y = 0; y < image.Height; y++)
        {
            for (var x = 0; x < image.Width; x++)
            {
                var sum = 0;
                var count = 0;
                for (var offsetY = -radius; offsetY <= radius; offsetY++)
                {
                    var sourceY = y + offsetY;
                    if (sourceY < 0 || sourceY >= image.Height)
                    {
                        continue;
                    }

                    for (var offsetX = -radius; offsetX <= radius; offsetX++)
                    {
                        var sourceX = x + offsetX;
                        if (sourceX < 0 || sourceX >= image.Width)
                        {
                            continue;
                        }

                        sum += image.Data[(sourceY * image.Width) + sourceX];
                        count++;
                    }
                }

                // Integer division rounds the mean down; for example, 4 samples summing to 1021
                // give 255.
                result.Data[(y * image.Width) + x] = (byte)(sum / Math.Max(1, count));
            }
        }

        return result;
    }

    /// <summary>
    /// Bounds are rounded and then clamped so the rectangle lies inside the image. Example: on a
    /// 100x80 image, bounds (90, 70, 30, 30) give x 90, y 70, width 10 and height 10; a box that
    /// starts past the right or bottom edge gives width or height 0 and an empty buffer.
    /// </summary>
    public CapturedImage Crop(CapturedImage image, VisionRegion region)
    {
        ArgumentNullException.ThrowIfNull(image);
        ArgumentNullException.ThrowIfNull(region);
        if (region.Shape != VisionRegionShape.Rectangle)
        {
            throw new NotSupportedException("Managed crop currently supports rectangle regions only.");
        }

        // Bytes per pixel are Channels times bits per channel divided by 8, and the row copy
        // assumes packed rows with no padding.
        var bytesPerPixel = Math.Max(1, image.Channels * image.BitsPerPixel / 8);
        var x = Math.Clamp((int)Math.Round(region.Bounds.X), 0, image.Width);
        var y = Math.Clamp((int)Math.Round(region.Bounds.Y), 0, image.Height);
        var width = Math.Clamp((int)Math.Round(region.Bounds.Width), 0, image.Width - x);
        var height = Math.Clamp((int)Math.Round(region.Bounds.Height), 0, image.Height - y);
        var result = CloneMetadata(image);
        result.Width = width;
        result.Height = height;
        result.Data = new byte[width * height * bytesPerPixel];
        var sourceStride = image.Width * bytesPerPixel;
        var targetStride = width * bytesPerPixel;
        for (var row = 0; row < height; row++)
        {
            Buffer.BlockCopy(
                image.Data,
                ((y + row) * sourceStride) + (x * bytesPerPixel),
                result.Data,
                row * targetStride,
                targetStride);
        }

        return result;
    }

    /// <summary>
    /// Applies the BT.601 luma weights 0.299, 0.587 and 0.114 to red, green and blue. Byte order is
    /// chosen from the format, so anything other than Rgb24 and Rgba32 is read with blue first, and
    /// alpha is skipped through the per-pixel step. Example: BGR bytes (0, 0, 255) give
    /// round(255*0.299) = 76.
    /// </summary>
    private static CapturedImage ConvertRgbLikeToGray8(CapturedImage image)
    {
        var bytesPerPixel = Math.Max(1, image.Channels * image.BitsPerPixel / 8);
        var swapRedBlue = image.PixelFormat is VisionImagePixelFormat.Rgb24 or VisionImagePixelFormat.Rgba32;
        var result = CloneMetadata(image);
        result.PixelFormat = VisionImagePixelFormat.Gray8;
        result.Channels = 1;
        result.BitsPerPixel = 8;
        result.Data = new byte[image.Width * image.Height];
        for (var i = 0; i < result.Data.Length; i++)
        {
            var source = i * bytesPerPixel;
            var blue = image.Data[swapRedBlue ? source + 2 : source];
            var green = image.Data[source + 1];
            var red = image.Data[swapRedBlue ? source : source + 2];
            result.Data[i] = (byte)Math.Clamp((int)Math.Round((red * 0.299d) + (green * 0.587d) + (blue * 0.114d)), 0, 255);
        }

        return result;
    }

    private static void EnsureGray8(CapturedImage image)
    {
        if (image.PixelFormat != VisionImagePixelFormat.Gray8 || image.Channels != 1 || image.BitsPerPixel != 8)
        {
            throw new NotSupportedException("Managed image processing currently supports Gray8 images only.");
        }
    }

    /// <summary>
    /// Copies the pixel array, so the result and the input do not share a buffer.
    /// </summary>
    private static CapturedImage Clone(CapturedImage image)
    {
        var result = CloneMetadata(image);
        result.Data = image.Data.ToArray();
        return result;
    }

    /// <summary>
    /// Copies every descriptive field and each metadata entry, key by key, but leaves Data to the
    /// caller, which assigns a buffer sized for the new layout.
    /// </summary>
    private static CapturedImage CloneMetadata(CapturedImage image)
    {
        var result = new CapturedImage
        {
            Width = image.Width,
            Height = image.Height,
            Channels = image.Channels,
            BitsPerPixel = image.BitsPerPixel,
            PixelFormat = image.PixelFormat,
            SourcePath = image.SourcePath,
            Timestamp = image.Timestamp,
            CameraId = image.CameraId,
            FrameNumber = image.FrameNumber
        };
        foreach (var metadata in image.Metadata)
        {
            result.Metadata[metadata.Key] = metadata.Value;
        }

        return result;
    }
}
