/*
 * Holds one image's pixel buffer with its geometry, pixel format and source details, so it can
 * travel between capture, processing and display.
 */
namespace BRAVANIA.Vision.Models;

/// <summary>
/// 采集或加载得到的图像。Data 按行紧密排列，每行 Width * Channels 字节。
/// </summary>
public sealed class CapturedImage
{
    public byte[] Data { get; set; } = [];

    public int Width { get; set; }

    public int Height { get; set; }

    public int Channels { get; set; }

    /// <summary>
    /// 每通道位数（8 位图像为 8）。
    /// </summary>
    public int BitsPerPixel { get; set; }

    public VisionImagePixelFormat PixelFormat { get; set; }

    public string? SourcePath { get; set; }

    public DateTime Timestamp { get; set; }

    public string? CameraId { get; set; }

    public long FrameNumber { get; set; }

    public Dictionary<string, object?> Metadata { get; set; } = new();

    /// <summary>
    /// False for the empty default array and also for a null array assigned through the setter.
    /// </summary>
    public bool HasData => Data is { Length: > 0 };
}
