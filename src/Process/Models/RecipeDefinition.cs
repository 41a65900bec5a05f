/*
 * Configuration models for recipe fields. RspCfgDefinition ties a step key to a variable path plus
 * display, range and state settings. GroupDefinition and KeyMapping describe grouping and
 * visibility by key pattern, and FieldOverride carries optional per-field changes. The file also
 * holds the process and step status enums and small parameter types. Of a definition,
 * ProcessPhaseContext reads only the Variable path, to route setpoint writes and value reads.
 */
using System.Collections.Generic;
using BRAVANIA.Variable.Models;

namespace BRAVANIA.Process.Models;

/// <summary>工艺参数配置字典 — 参数定义 + 字段配置 + 下拉选项 + 安全关闭 + Key 联动。</summary>
public sealed class RspCfgDefinition
{
    public ProcessStepKey Key { get; set; }
    public KeyType StepKeyType { get; set; } = KeyType.ParamKey;

    // ── 参数定义
    public VariablePath Variable { get; set; } = VariablePath.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string DisplayNameEN { get; set; } = string.Empty;
    public string Unit { get; set; } = string.Empty;
    public FieldType Type { get; set; } = FieldType.String;

    // ── 字段配置
    public int? Precision { get; set; }
    public double? MinValue { get; set; }
    public double? MaxValue { get; set; }
    public double? Step { get; set; }
    public double? StepTime { get; set; }
    public List<string>? EnumValues { get; set; }
    public string? DefaultValue { get; set; }

    // ── 状态标记
    public bool IsReadOnly { get; set; }
    public bool IsRequired { get; set; }
    public bool IsSensitive { get; set; }
    public bool IsEnabled { get; set; } = true;

    // ── 扩展字段（来自:3-5-12 typeinfo）
    public string Description { get; set; } = string.Empty;
    public int GridOrder { get; set; }
}

/// <summary>Key 分类组定义。</summary>
public sealed class GroupDefinition
{
    public string GroupId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Icon { get; set; } = string.Empty;
    public int DisplayOrder { get; set; }
    public string Description { get; set; } = string.Empty;
    public bool IsCollapsed { get; set; }
}

/// <summary>Key 映射规则。</summary>
public sealed class KeyMapping
{
    public string MappingId { get; set; } = string.Empty;
    public string KeyPattern { get; set; } = string.Empty;
    public List<string> VisibleGroups { get; set; } = [];
    public Dictionary<ProcessStepKey, FieldOverride> FieldOverrides { get; set; } = [];
}

/// <summary>字段级覆盖配置。</summary>
public sealed class FieldOverride
{
    /// <summary>
    /// Every member is nullable, so an unset value stays distinguishable from an explicit false or
    /// zero.
    /// </summary>
    public bool? IsVisible { get; set; }
    public bool? IsRequired { get; set; }
    public object? DefaultValue { get; set; }
    public double? MinValue { get; set; }
    public double? MaxValue { get; set; }
}

// ---------------------------------------------------------------------------
// Enums
// ---------------------------------------------------------------------------

/// <summary>流程执行状态 — 对齐 Legacy ProcessStatus（8值含 Faulted）。</summary>
public enum ProcessStatus
{
    /// <summary>
    /// Idle is the status a new execution context starts with.
    /// </summary>
    Idle,
    Preparing,
    Running,
    Paused,
    Aborting,
    Completed,
    Faulted,
    Aborted
}

public enum StepExecutionStatus { Pending, Running, Completed, Skipped, Failed }

/// <summary>步骤输出参数。</summary>
public sealed class StepParam
{
    public ProcessStepKey Key { get; set; }
    public object? Value { get; set; }
    /// <summary>
    /// RecipeStep's gas and power getters and ProcessPhaseContext's parameter readers only use
    /// parameters with IsValid set, and treat an invalid one as absent.
    /// </summary>
    public bool IsValid { get; set; }
    public string Remarks { get; set; } = string.Empty;
}

/// <summary>步骤参数类型 — Process 类 / Parameter 类。</summary>
public enum KeyType { ProcessKey, ParamKey }

public enum FieldType
{
    Numeric,
    Enum,
    Boolean,
    String,
    Table,
    Curve
}

public enum ShutdownActionType
{
    DigitalOutput,
    AnalogOutput,
    Variable
}
