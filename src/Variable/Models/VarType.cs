/*
 * Value types a variable can hold, from primitives and strings to image, region and vision-result
 * shapes. IVariableTypeRegistry maps these to and from string type ids.
 */
namespace BRAVANIA.Variable.Models;

public enum VarType
{
    Bool,
    Int,
    Long,
    Double,
    String,
    Image,
    Region,
    VisionPoint,
    VisionRect,
    VisionCircle,
    VisionRotatedRect,
    MatchResult,
    MultiMatchResult,
    LineResult,
    CircleResult,
    EllipseResult,
    DistanceResult,
    OcrResult,
    BarcodeResult,
    MultiBarcodeResult
}
