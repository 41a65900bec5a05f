using System;

namespace BRAVANIA.Core.Models;

/// <summary>
/// Enum values may be stored or compared numerically; append new members rather than renumbering.
/// </summary>
public enum SafetyCheckType
{
    Variable = 0,
    Io = 1,
    AxisPosition = 2,
    /// <summary>
    /// 引用多个可复用条件组，组内 AND，条件组之间 OR。
    /// </summary>
    ConditionGroup = 3,
    CustomSection = 4,
}

/// <summary>
/// Ordered by severity, from Allowed at 0 to emergency stop at 5. Anything other than Allowed is
/// treated as not allowed by IsAllowed.
/// </summary>
public enum SafetyDecision
{
    Allowed = 0,
    Blocked = 1,
    BlockedAndPause = 2,
    BlockedAndStop = 3,
    BlockedAndFault = 4,
    BlockedAndEmergencyStop = 5
}

public enum SafetySubjectType
{
    None = 0,
    Axis = 1,
    Do = 2,
    /// <summary>
    /// Analog output channel / 模拟输出通道
    /// </summary>
    AnalogOutput = 3
}

/// <summary>
/// WriteDo and WriteDa are the kinds set by the IO and analog output factories; the axis kinds are
/// set by callers.
/// </summary>
public enum SafetyOperationKind
{
    None = 0,
    EnableAxis = 1,
    DisableAxis = 2,
    Home = 3,
    JogPositive = 4,
    JogNegative = 5,
    MoveAbsolute = 6,
    MoveRelative = 7,
    StartTorqueControl = 8,
    ChangeTorque = 9,
    WriteDo = 10,
    WriteDa = 11
}

/// <summary>
/// Variable value type for safety comparison
/// </summary>
public enum SafetyVariableValueType
{
    /// <summary>
    /// Numeric value / 数值
    /// </summary>
    Number = 0,

    /// <summary>
    /// Boolean value / 布尔值
    /// </summary>
    Boolean = 1,

    /// <summary>
    /// String value / 字符串值
    /// </summary>
    String = 2
}

/// <summary>
/// IO Type / IO 类型
/// </summary>
public enum IoType
{
    DI = 0,
    DO = 1,
    DA = 2
}
