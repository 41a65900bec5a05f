/*
 * Camera settings enums; where Unknown is declared first, it is the zero default value.
 */
namespace BRAVANIA.Vision.Models;

public enum CameraInterfaceType
{
    Unknown,
    USB,
    GigE,
    CameraLink,
    CoaXPress
}

public enum TriggerMode
{
    /// <summary>
    /// Continuous is zero, so an unset TriggerMode field reads as Continuous.
    /// </summary>
    Continuous,
    Software,
    Hardware
}

public enum CameraTriggerSource
{
    Unknown,
    Software,
    Line0,
    Line1,
    Line2,
    Line3
}

public enum CameraTriggerActivation
{
    RisingEdge,
    FallingEdge,
    LevelHigh,
    LevelLow
}

public enum CameraLineOutputMode
{
    Output,
    Strobe
}
