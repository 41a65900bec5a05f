/*
 * Checks a monitor rule catalog for settings that leave rules inert or skipped, and returns the
 * findings as a list instead of throwing; every issue it produces is error-level. A first pass
 * over all rules, enabled or not, reports repeated IDs. A second pass checks each enabled rule,
 * then each of its conditions, first for its data source and then for its value type. Hardware
 * references are tried as an IO endpoint key before an axis reference, and an optional callback
 * checks that the referenced resource exists. Nothing is kept between calls.
 */
using BRAVANIA.Core.Rules.Conditions;

namespace BRAVANIA.Core.Models;

/// <summary>监控条件目录中关键事实的静态完整性校验。</summary>
public static class MonitorRuleCatalogValidator
{
    public static IReadOnlyList<MonitorRuleValidationIssue> Validate(
        MonitorRuleCatalog catalog,
        Func<string, bool>? hardwareExists = null)
    {
        var issues = new List<MonitorRuleValidationIssue>();
        // A null catalog is treated as empty, which gives an empty issue list.
        var rules = catalog?.Rules ?? new List<MonitorRule>();
        // IDs are compared trimmed and case-insensitively, so "R1" and " r1 " clash; blank IDs are
        // skipped here and left to the per-rule pass.
        var ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var rule in rules)
        {
            var ruleId = rule?.Id?.Trim() ?? string.Empty;
            // HashSet.Add returns false on a repeat, so an ID used three times gives two
            // DuplicateId issues.
            if (!string.IsNullOrEmpty(ruleId) && !ids.Add(ruleId))
                issues.Add(Error(ruleId, "DuplicateId", $"规则 ID '{ruleId}' 重复，后者会覆盖/干扰前者的报警与状态。"));
        }

        foreach (var rule in rules)
        {
            // Disabled or null rules get no further checks, though their IDs still counted toward
            // duplicates above.
            if (rule is null || !rule.Enabled)
                continue;
            ValidateRule(rule, hardwareExists, issues);
        }

        return issues;
    }

    private static void ValidateRule(
        MonitorRule rule,
        Func<string, bool>? hardwareExists,
        List<MonitorRuleValidationIssue> issues)
    {
        var ruleId = rule.Id?.Trim() ?? string.Empty;
        if (string.IsNullOrEmpty(ruleId))
        {
            issues.Add(Error(ruleId, "IdRequired", "规则 ID 不能为空，该行会被引擎跳过。"));
            return;
        }
        // A rule with no reaction is still checked further; only a missing ID or an empty
        // condition list ends a rule's checks early.
        if (rule.Safety is null && rule.Alarm is null)
            issues.Add(Error(ruleId, "NoReaction", "未配置任何反应（安全联锁/报警），该行是惰性配置。"));

        var conditions = rule.Conditions;
        if (conditions is null || conditions.Count == 0)
        {
            issues.Add(Error(ruleId, "GroupEmpty", "条件组没有任何条件，该行会被引擎跳过。"));
            return;
        }
        foreach (var condition in conditions)
            ValidateCondition(rule, condition, hardwareExists, issues);
    }

    private static void ValidateCondition(
        MonitorRule rule,
        MonitorCondition condition,
        Func<string, bool>? hardwareExists,
        List<MonitorRuleValidationIssue> issues)
    {
        var ruleId = rule.Id?.Trim() ?? string.Empty;
        var cid = string.IsNullOrWhiteSpace(condition.ConditionId) ? "(未命名)" : condition.ConditionId;
        // Any Kind other than Variable, including an undefined enum value, is checked as a
        // hardware reference.
        if (condition.Kind == MonitorConditionKind.Variable)
        {
            if (string.IsNullOrWhiteSpace(condition.VariablePath))
                issues.Add(Error(ruleId, "ConditionVariableRequired", $"条件 '{cid}' 未填写变量路径，运行期会被静默跳过。"));
        }
        else
        {
            // Hardware 通道：两类合法引用
            //   裸端点：DI|DO|AI|AO:path    工程化轴：Axis ResourceRef（无前缀）
            ValidateHardware(ruleId, cid, condition, hardwareExists, issues);
        }

        // The type checks run whatever the source check found, so one condition can add several
        // issues.
        switch (condition.VarType)
        {
            case MonitorVarType.Bool:
                break;
            case MonitorVarType.Enum:
                if (condition.Operator != ComparisonOperator.Equal && condition.Operator != ComparisonOperator.NotEqual)
                    issues.Add(Error(ruleId, "ConditionEnumOperator", $"条件 '{cid}' 枚举比较仅支持 等于/不等于。"));
                if (string.IsNullOrWhiteSpace(condition.ExpectedValue))
                    issues.Add(Error(ruleId, "ConditionEnumValueRequired", $"条件 '{cid}' 未选择枚举期望值。"));
                break;
            case MonitorVarType.Number:
            case MonitorVarType.Integer:
                // In range mode only the bounds are checked, because EvaluateNumber ignores the
                // operator there; outside range mode the bounds are not checked.
                if (condition.UseRange)
                {
                    if (condition.Min > condition.Max)
                        issues.Add(Error(ruleId, "ConditionRangeInvalid", $"条件 '{cid}' 区间下界大于上界（Min > Max）。"));
                }
                else if (condition.Operator == ComparisonOperator.Unknown)
                    issues.Add(Error(ruleId, "ConditionOperatorUnknown", $"条件 '{cid}' 比较运算符无效（Unknown）。"));
                break;
        }
    }

    // 硬件引用解析（IO 端点键或轴引用）
    private static void ValidateHardware(
        string ruleId, string cid, MonitorCondition condition, Func<string, bool>? hardwareExists, List<MonitorRuleValidationIssue> issues)
    {
        var reference = condition.Hardware?.Trim() ?? string.Empty;
        if (string.IsNullOrEmpty(reference))
        {
            issues.Add(Error(ruleId, "ConditionHardwareRequired", $"条件 '{cid}' 未选择硬件资源，运行期会被静默跳过。"));
            return;
        }
        // The IO key must be tried first, because TryParseAxisRef accepts any non-blank text and
        // would otherwise take "DI:x" as an axis; text that fails the key parse, such as "DX:x",
        // goes to the axis path.
        if (TryParseResourceKey(reference, out _, out _))
        {
            ValidateIoEndpoint(ruleId, cid, reference, hardwareExists, issues);
            return;
        }
        if (TryParseAxisRef(reference, out _))
        {
            ValidateAxisHardware(ruleId, cid, reference, hardwareExists, issues);
            return;
        }
        issues.Add(Error(ruleId, "ConditionHardwareInvalid", $"条件 '{cid}' 硬件引用 '{reference}' 无法解析（IO 须为 DI|DO|AI|AO:path，轴须为 Axis ResourceRef）。"));
    }

    /// <summary>
    /// With no callback, existence is not checked, and only the reference's form is validated.
    /// </summary>
    private static void ValidateIoEndpoint(
        string ruleId, string cid, string text, Func<string, bool>? hardwareExists, List<MonitorRuleValidationIssue> issues)
    {
        // The trimmed reference is passed whole, so the lookup must accept the full
        // "DI:path" form.
        if (hardwareExists is not null && !hardwareExists(text))
            issues.Add(Error(ruleId, "ConditionHardwareNotFound", $"条件 '{cid}' 端点路径 '{text}' 在裸端点目录中不存在。"));
    }

    private static void ValidateAxisHardware(
        string ruleId, string cid, string text, Func<string, bool>? hardwareExists, List<MonitorRuleValidationIssue> issues)
    {
        // 工程化 ID（FAC-0003/RC=01/SL=01）在设备目录中须存在（槽位被删/改 → 监控断链静默漏报）
        if (hardwareExists is not null && !hardwareExists(text))
            issues.Add(Error(ruleId, "ConditionHardwareNotFound", $"条件 '{cid}' 轴引用 '{text}' 在设备目录中不存在（槽位被删/改）。"));
    }

    /// <summary>轴引用（Axis ResourceRef，bare path）→ 规范化路径。</summary>
    public static bool TryParseAxisRef(string? text, out string axisPath)
    {
        axisPath = text?.Trim() ?? string.Empty;
        return !string.IsNullOrWhiteSpace(axisPath);
    }

    /// <summary>端点键 <c>DI|DO|AI|AO:path</c> → (kind, path)。</summary>
    public static bool TryParseResourceKey(string? text, out string kind, out string key)
    {
        // Outputs are cleared first, so callers see empty strings on every false return.
        kind = string.Empty;
        key = string.Empty;
        if (string.IsNullOrEmpty(text))
            return false;
        var colonIndex = text.IndexOf(':');
        // A missing, leading or trailing colon is rejected; only the first colon splits, so
        // "AI:a:b" gives kind AI and key "a:b".
        if (colonIndex <= 0 || colonIndex == text.Length - 1)
            return false;
        // The kind is trimmed and upper-cased, so "di : x1" parses as DI with key "x1".
        kind = text[..colonIndex].Trim().ToUpperInvariant();
        key = text[(colonIndex + 1)..].Trim();
        // The length check catches a key made only of spaces, e.g. "DI:  ", which passes the colon
        // test but trims to empty.
        return (kind is "DI" or "DO" or "AI" or "AO") && key.Length > 0;
    }

    private static MonitorRuleValidationIssue Error(string ruleId, string code, string message)
        => new() { RuleId = ruleId, Severity = MonitorRuleValidationSeverity.Error, Code = code, Message = message };
}
