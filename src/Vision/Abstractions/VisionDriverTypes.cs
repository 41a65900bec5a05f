/*
 * Holds string constants naming driver kinds; only the camera kind is defined.
 */
namespace BRAVANIA.Vision.Abstractions;

public static class VisionDriverTypes
{
    public const string Camera = "Camera";
}
