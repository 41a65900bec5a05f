/*
 * Plain mutable data types describing reusable condition groups: a set holds groups, a group holds
 * conditions, and each condition carries one IO, axis or variable config. Nothing here evaluates
 * conditions; the defaults make a freshly constructed group enabled, All-mode, with a Blocked
 * decision and no conditions.
 */
using System.Collections.Generic;

namespace BRAVANIA.Core.Models;

/// <summary>
/// 可复用的安全条件组。
/// 采用 OR / Any：多个条件组中任意一个满足，就认为当前组合满足。
/// </summary>
public sealed class ConditionGroupSet
{
    /// <summary>
    /// Newly constructed sets are stamped with this version through the SchemaVersion default; a
    /// value assigned later through the setter replaces it.
    /// </summary>
    public const int CurrentSchemaVersion = 2;

    public int SchemaVersion { get; set; } = CurrentSchemaVersion;
    public List<ConditionGroupItem> Groups { get; set; } = new();
}

/// <summary>
/// 单个条件组。组内默认采用 AND / All：所有条件都满足时判定成立。
/// </summary>
public sealed class ConditionGroupItem
{
    public string GroupId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public bool Enabled { get; set; } = true;
    public SafetyConditionMatchMode MatchMode { get; set; } = SafetyConditionMatchMode.All;
    /// <summary>
    /// An empty list is allowed here; how an empty All or Any group resolves is left to whatever
    /// code evaluates it.
    /// </summary>
    public List<SafetyConditionItem> Conditions { get; set; } = new();
    public string Message { get; set; } = string.Empty;
    /// <summary>
    /// Decision the group yields; it defaults to Blocked rather than Allowed.
    /// </summary>
    public SafetyDecision Decision { get; set; } = SafetyDecision.Blocked;
}

/// <summary>
/// 条件组中的单个条件。统一承载变量、轴、IO 三类条件。
/// </summary>
public sealed class SafetyConditionItem
{
    public string ConditionId { get; set; } = string.Empty;
    /// <summary>
    /// Source names which one of the three nullable config objects below the condition uses; the
    /// other two may stay null.
    /// </summary>
    public SafetyConditionSource Source { get; set; } = SafetyConditionSource.None;
    public IoConditionConfig? Io { get; set; }
    public AxisConditionConfig? Axis { get; set; }
    public VariableConditionConfig? Variable { get; set; }
}

/// <summary>
/// IO 条件配置。
/// </summary>
public sealed class IoConditionConfig
{
    public string HardwareId { get; set; } = string.Empty;
    public IoType IoType { get; set; } = IoType.DI;
    public string Operator { get; set; } = "=";
    public bool ExpectedState { get; set; } = true;
}

/// <summary>
/// 轴条件配置。
/// </summary>
public sealed class AxisConditionConfig
{
    public SafetyAxisMetric Metric { get; set; } = SafetyAxisMetric.Position;
    public string HardwareId { get; set; } = string.Empty;
    public string Operator { get; set; } = "InRange";
    /// <summary>
    /// ExpectedValue, MinValue and MaxValue are all nullable so a condition only carries the values
    /// its Operator needs.
    /// </summary>
    public double? ExpectedValue { get; set; }
    public double? MinValue { get; set; }
    public double? MaxValue { get; set; }
    public double Precision { get; set; } = 0.001;
    public string Unit { get; set; } = "mm";
}

/// <summary>
/// 变量条件配置。
/// </summary>
public sealed class VariableConditionConfig
{
    public string Key { get; set; } = string.Empty;
    public SafetyVariableValueType ValueType { get; set; } = SafetyVariableValueType.Number;
    public string Operator { get; set; } = "=";
    /// <summary>
    /// Kept as a string for every ValueType, so Number, Boolean and String conditions share one
    /// field; the default pairs Number with "=" and "0".
    /// </summary>
    public string ExpectedValue { get; set; } = "0";
    public double Precision { get; set; } = 0.001;
}
