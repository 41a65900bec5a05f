/*
 * Enums for region shapes, edge polarity, edge search direction and the graphic kinds used to draw
 * overlays.
 */
namespace BRAVANIA.Vision.Models;
public enum VisionRegionShape
{
    Rectangle,
    Ellipse,
    RotatedRectangle,
    Polygon,
    Circle,
    Line,
    Point
}

public enum VisionEdgePolarity
{
    Rising,
    Falling,
    Both
}

public enum VisionEdgeSearchDirection
{
    LeftToRight,
    RightToLeft,
    TopToBottom,
    BottomToTop
}

/// <summary>
/// Text and Crosshair appear only here, not among the region shapes.
/// </summary>
public enum VisionOverlayGraphicType
{
    Point,
    Line,
    Circle,
    Rectangle,
    RotatedRectangle,
    Polygon,
    Text,
    Crosshair
}
