namespace BRAVANIA.Motion.Abstractions;

/// <summary>
/// 运动驱动类型标识。
/// </summary>
public static class MotionDriverTypes
{
    /// <summary>
    /// These strings are driver type identifiers, so changing them breaks any lookup that compares
    /// against the stored value.
    /// </summary>
    public const string Card = "MotionCard";
    public const string Axis = "MotionAxis";
    public const string Io = "MotionIo";
}

/// <summary>
/// I/O 端口类型。
/// </summary>
public enum MotionIoPortKind
{
    /// <summary>
    /// The numeric values are explicit, so persisted or exchanged port kinds keep their meaning if
    /// members are reordered.
    /// </summary>
    Di = 0,
    Do = 1,
    Ad = 2,
    Da = 3,
}

/// <summary>
/// 轴驱动句柄。
/// </summary>
public interface IMotionAxisDriverHandle
{
    /// <summary>全局轴索引。</summary>
    int GlobalAxisIndex { get; }

    /// <summary>轴句柄。</summary>
    IMotionAxis Axis { get; }
}

/// <summary>
/// I/O 驱动句柄。
/// </summary>
public interface IMotionIoDriverHandle
{
    /// <summary>卡索引。</summary>
    int CardIndex { get; }

    /// <summary>卡内端口索引。</summary>
    int LocalPortIndex { get; }

    /// <summary>全局端口索引。</summary>
    int GlobalPortIndex { get; }

    /// <summary>端口类型。</summary>
    MotionIoPortKind Kind { get; }

    /// <summary>端口句柄。</summary>
    IHardwareHandle Port { get; }
}
