/*
 * Enums for image file and pixel formats, result states and item kinds, plus a flags set of
 * algorithm capabilities.
 */
using System;

namespace BRAVANIA.Vision.Models;
public enum VisionImageFileFormat
{
    Auto,
    Bmp,
    Jpeg,
    Png,
    Tiff,
    Raw
}

public enum VisionImagePixelFormat
{
    Unknown,
    Gray8,
    Bgr24,
    Rgb24,
    Bgra32,
    Rgba32,
    Gray16,
    Float32
}

public enum VisionResultState
{
    Unknown,
    Completed,
    Warning,
    Failed,
    Skipped
}

public enum VisionResultItemKind
{
    Measurement,
    Detection,
    Classification,
    Segmentation,
    Ocr,
    Barcode,
    Match,
    Geometry,
    Message
}

/// <summary>
/// Each capability is its own bit, so values combine with OR: Barcode | Ocr gives 16 + 32 = 48.
/// </summary>
[Flags]
public enum VisionAlgorithmCapability
{
    None = 0,
    ImageCodec = 1 << 0,
    ImagePreprocessing = 1 << 1,
    TemplateMatching = 1 << 2,
    GeometryMeasurement = 1 << 3,
    Barcode = 1 << 4,
    Ocr = 1 << 5,
    Calibration = 1 << 6,
    ImageGeometryDetection = 1 << 7,
    CoordinateTransform = 1 << 8
}
