using BRAVANIA.Core.Enums;
using BRAVANIA.Core.Rules.Conditions;

namespace BRAVANIA.Core.Models;

/// <summary>变量条件数据源通道。</summary>
public enum MonitorConditionKind
{
    /// <summary>
    /// 变量条件：<c>VariablePath</c> 直接承载 <c>VariableDefinition(@"…")</c> 生成的稳定路径（UID 优先）。
    /// </summary>
    Variable = 0,

    /// <summary>
    /// 硬件：<c>Hardware</c> 复用 <c>MaintainedInput.Hardware</c> 的统一资源键
    /// （<c>DI|DO|AI|AO:path</c>），或为 Axis ResourceRef（工程化 ID: <c>FAC-0003/RC=01/SL=01</c>；遗留 bare path: <c>/Root/base/axis1</c>）。
    /// 使用对应的 Var 类型（Bool/Integer/Number）与比较方式。
    /// </summary>
    Hardware = 1,
}

/// <summary>变量条件的变量类型（bool 走二值判断，数值走比较，枚举走离散值比较）。</summary>
public enum MonitorVarType
{
    Bool = 0,
    Enum = 1,
    Number = 2,
    Integer = 3
}

/// <summary>监控规则作用域（单一权威写源，UI/引擎/CRUD 均从此处推导）。</summary>
public enum MonitorRuleScope
{
    /// <summary>用户自定义。可按 Id 自由增删。</summary>
    Custom = 0,

    /// <summary>平台必备。硬锁：不可删除/禁用/改 Id/清空条件，反应可改（如调低急停等级）。来自模板 platform_rules。</summary>
    Platform = 1,

    /// <summary>设备必备。半锁：不可删除/禁用/改 Id，反应与条件可由用户在设备上按需调整（如真空度范围）。来自模板 equipment_rules。</summary>
    Equipment = 2
}

/// <summary>
/// 判定形态（正交于 <see cref="MonitorRuleScope"/>、与其自由组合）：
/// <para><see cref="Continuous"/>（连续）= 条件一旦成立即立刻反应（安全/报警都可），范式为「硬件异常即报警/停机」，
/// 如 DI 急停触发、AO 越限报警——是否联锁由 <c>Safety</c> 是否配置决定，无需预言当时机器在动还是静止。</para>
/// <para><see cref="CommandGate"/>（命令门禁）= 条件只在 IPC 命令发出的进入瞬间评测一次、此刻不成立则拦截并审计（<c>SafetyDecisionAuditEvent</c>），
/// 适合「前提与业务动作强相关」的约束；前提未命中时给出明确提示而非静默忽略。</para>
/// </summary>
public enum MonitorEnforcement
{
    /// <summary>连续监控：条件成立即立刻反应（安全联锁和/或报警）。平台/设备必备默认如此。</summary>
    Continuous = 0,

    /// <summary>命令门禁：仅在命令发出的进入瞬间评测一次，此刻不成立则拦截并审计。</summary>
    CommandGate = 1
}

/// <summary>
/// 单条条件（解析后的纯数据）：<see cref="Kind"/> 决定数据源通道——
/// <see cref="MonitorConditionKind.Variable"/> 走变量路径（`VariableDefinition(@"…")` 直接承载生成路径），
/// <see cref="MonitorConditionKind.Hardware"/> 同时承载 IO 端点键（<c>DI|DO|AI|AO:path</c>，与 MaintainedInput 同源）
/// 与工程化轴 ID（<c>FAC-0003/RC=01/SL=01</c>）。
/// </summary>
public sealed class MonitorCondition
{
    /// <summary>条件标识（用于校验提示中的显示名）。</summary>
    public string ConditionId { get; set; } = string.Empty;

    /// <summary>Variable（默认，兼容旧数据） / Hardware（端点键或轴 ID → GetValue）。</summary>
    public MonitorConditionKind Kind { get; set; } = MonitorConditionKind.Variable;

    /// <summary>Kind=Hardware 时有效：硬件引用——IO 端点键（<c>DI|DO|AI|AO:path</c>，与 MaintainedInput.Hardware 同源）
    /// 或工程化轴 ID（<c>FAC-0003/RC=01/SL=01</c>；遗留 bare path <c>/Root/base/axis1</c> 兼容）。</summary>
    public string Hardware { get; set; } = string.Empty;

    /// <summary>Kind=Variable 时有效：变量路径。</summary>
    public string VariablePath { get; set; } = string.Empty;

    /// <summary>
    /// Decides which evaluator applies: Bool uses TriggerState, Enum uses ExpectedValue, and
    /// Number/Integer use Operator or the range fields.
    /// </summary>
    public MonitorVarType VarType { get; set; } = MonitorVarType.Bool;

    // Bool 期望值。各通道的触发语义统一为「当前状态 == 期望值 → 条件成立」：
    //   DI/DO 端点：以 DI/DO 的运行态识别（调度写入的物理值）为当前状态；
    //   AI/AO 端点、微分构件通道、轴禁用：以配置/采集量为当前状态；
    //   编辑器 VariableDefinition：以设置值为当前状态（用户意图）
    public bool TriggerState { get; set; }

    // Number：运算符 + 操作数；或区间（两数+传感正/负逻辑），可用「区间外」反转
    public ComparisonOperator Operator { get; set; } = ComparisonOperator.Equal;
    /// <summary>
    /// Used only when UseRange is false.
    /// </summary>
    public double Operand { get; set; }

    public bool UseRange { get; set; }
    /// <summary>
    /// Inverts the result, so Min=1, Max=5 with RangeOutside matches 0.5 and 6 but not 3.
    /// </summary>
    public bool RangeOutside { get; set; }
    /// <summary>
    /// The bounds are inclusive on both ends.
    /// </summary>
    public double Min { get; set; }
    public double Max { get; set; }

    // 枚举期望值（离散模式匹配）
    public string ExpectedValue { get; set; } = string.Empty;

    // 实数相等比较容差（传感/浮点误差，如真空度读数 ±0.001），默认 0.001
    public double Precision { get; set; } = 0.001;
}

/// <summary>安全反应（意图）</summary>
public sealed class SafetyReaction
{
    /// <summary>
    /// This default maps to AlarmLevel.Warning via MapDecisionToAlarmLevel.
    /// </summary>
    public SafetyDecision Decision { get; set; } = SafetyDecision.Blocked;
    public string Message { get; set; } = string.Empty;
}

/// <summary>报警反应（意图）</summary>
public sealed class AlarmReaction
{
    public AlarmLevel Level { get; set; } = AlarmLevel.Info;
    /// <summary>
    /// Milliseconds. The validator applies no range check to it.
    /// </summary>
    public int DelayMs { get; set; }
    public string Message { get; set; } = string.Empty;
}

/// <summary>单条监控规则（原子，作用域由 <see cref="Scope"/> 唯一承载）。</summary>
public sealed class MonitorRule
{
    /// <summary>作用域（单一权威写源，UI/引擎/CRUD 均从此处推导）。</summary>
    public MonitorRuleScope Scope { get; set; } = MonitorRuleScope.Custom;

    /// <summary>判定形态（正交于 <see cref="MonitorRuleScope"/>，随平台/设备模板下发，无 UI）。</summary>
    public MonitorEnforcement Enforcement { get; set; } = MonitorEnforcement.Continuous;

    /// <summary>条件列表匹配模式（全部/任意）；规格文档「条件可为单条件或条件数组」。</summary>
    public SafetyConditionMatchMode MatchMode { get; set; } = SafetyConditionMatchMode.All;

    /// <summary>
    /// Trimmed and compared case-insensitively by the validator. It is also the suffix of the alarm
    /// ID, so "R1" becomes "M:R1".
    /// </summary>
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Disabled rules skip validation, apart from the duplicate-ID check.
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>用户说明图绝对路径（可选）。</summary>
    public string ImagePath { get; set; } = string.Empty;

    /// <summary>
    /// An empty list is reported as GroupEmpty, and Combine returns false for no results.
    /// </summary>
    public List<MonitorCondition> Conditions { get; set; } = new();

    /// <summary>安全联锁反应（可选）。</summary>
    public SafetyReaction? Safety { get; set; }

    /// <summary>普通报警反应（可选）。</summary>
    public AlarmReaction? Alarm { get; set; }
}

public sealed class MonitorRuleCatalog
{
    /// <summary>
    /// New catalogs are stamped with this version.
    /// </summary>
    public const int CurrentSchemaVersion = 2;

    public int SchemaVersion { get; set; } = CurrentSchemaVersion;
    public List<MonitorRule> Rules { get; set; } = new();
}

/// <summary>监控规则静态校验的问题级别。</summary>
public enum MonitorRuleValidationSeverity
{
    /// <summary>提示：规则可运行，但配置者的意图可能未按预期生效。</summary>
    Warning = 0,

    /// <summary>错误：规则在启动链路中不可审核为“根因监控完整”，例如被运行引擎跳过。</summary>
    Error = 1
}

/// <summary>规则级启动前校验问题；调用方决定仅计数还是生成 Alarm。</summary>
public sealed class MonitorRuleValidationIssue
{
    public string RuleId { get; init; } = string.Empty;
    public MonitorRuleValidationSeverity Severity { get; init; } = MonitorRuleValidationSeverity.Error;
    public string Code { get; init; } = string.Empty;
    public string Message { get; init; } = string.Empty;
}

/// <summary>报警/安全结果写入 AlarmService 时的去重键生成（每规则独立，避免与 ViewModel 报警冲突）。</summary>
public static class MonitorAlarmIds
{
    /// <summary>
    /// Monitor alarm IDs are "M:" plus the rule ID. IoFaultFor appends ":IoFault", so "R1" gives
    /// "M:R1:IoFault".
    /// </summary>
    public const string Prefix = "M:";
    /// <summary>配置类静态校验问题的报警前缀（监控管线自检，避免与运行态监控规则报警 ID 冲突）。</summary>
    public const string CfgPrefix = "CONFIG:";

    public static string For(string ruleId) => Prefix + ruleId;
    /// <summary>
    /// IO-fault alarm ID for a rule whose data source is broken.
    /// Kept separate from the main alarm ID so a condition match and an IO fault
    /// don't suppress each other (SameId dedup).
    /// </summary>
    public static string IoFaultFor(string ruleId) => Prefix + ruleId + ":IoFault";
    /// <summary>静态校验问题的报警 ID（如 CONFIG:DUP_ID）。</summary>
    public static string ForCfg(string key) => CfgPrefix + key;
}
