/*
 * Enums shared by the card layer and the domain layer. MotionStatus is a flags enum with
 * power-of-two values, so states combine: 6 means Moving and InPosition together.
 */
namespace BRAVANIA.Motion.Enums;

/// <summary>
/// I/O 状态。
/// </summary>
public enum IoStatus
{
    Off = 0,
    On = 1,
    Unknown = -1,
}

/// <summary>
/// 轴控制模式。
/// </summary>
public enum MotionControlMode
{
    Position = 0,
    Torque = 1,
}

/// <summary>
/// 统一运动错误码。
/// </summary>
public enum MotionErrorCode
{
    Success = 0,
    NotConnected = 10,
    NotInitialized = 11,
    InitializationFailed = 12,
    AxisNotEnabled = 20,
    AxisBusy = 21,
    AxisAlarm = 22,
    AxisNotHomed = 23,
    OutOfLimit = 30,
    HardwareLimitTriggered = 31,
    EmergencyStop = 32,
    SafetyDoorOpen = 33,
    Timeout = 40,
    CommunicationFailed = 41,
    InvalidParameter = 50,
    InvalidAddress = 51,
    NotSupported = 52,
    HardwareError = 90,
    /// <summary>
    /// DefaultMotionErrorMapper returns this for every nonzero raw code.
    /// </summary>
    Unknown = 99,
}

/// <summary>
/// 轴状态标志。
/// </summary>
[Flags]
public enum MotionStatus
{
    None = 0,
    Enabled = 1,
    Moving = 2,
    InPosition = 4,
    Homed = 8,
    PositiveLimit = 16,
    NegativeLimit = 32,
    HomeSignal = 64,
    Alarm = 128,
    EmergencyStop = 256,
}

/// <summary>
/// 多轴运动模式。
/// </summary>
public enum MultiAxisMoveMode
{
    Absolute = 0,
    Relative = 1,
}
