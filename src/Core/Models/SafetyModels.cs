namespace BRAVANIA.Core.Models;

/// <summary>
/// 条件组中的条件类型。
/// </summary>
public enum SafetyConditionSource
{
    /// <summary>
    /// Numeric values may be persisted, so existing numbers must not be reassigned.
    /// </summary>
    None = 0,
    Io = 1,
    Axis = 2,
    Variable = 3
}

/// <summary>
/// 条件组内的匹配方式。
/// </summary>
public enum SafetyConditionMatchMode
{
    All = 0,
    Any = 1
}

/// <summary>
/// 轴条件判定维度。
/// </summary>
public enum SafetyAxisMetric
{
    Position = 0
}
