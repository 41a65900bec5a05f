/*
 * These are stateless checks for a monitor rule's conditions. Each value kind (bool, enum, number)
 * has its own method that decides one condition against a current value. Combine then folds the
 * per-condition results by the rule's match mode. A separate helper maps a safety decision to a
 * default alarm level. No state is shared, so calls can come in any order.
 */
using BRAVANIA.Core.Enums;
using BRAVANIA.Core.Rules.Conditions;

namespace BRAVANIA.Core.Models;

/// <summary>
/// 单条 / 数组匹配的纯判定工具，按变量类型分派：
/// Bool 条件直接按当前状态判定（== TriggerState）；Enum 条件按离散值匹配；Number 条件按当前状态操作运算符判定（含区间 / 类型容差）。
/// </summary>
public static class MonitorConditionEvaluator
{
    /// <returns>Bool 条件：actual == TriggerState（直接匹配）。</returns>
    public static bool EvaluateBool(MonitorCondition condition, bool actual) => actual == condition.TriggerState;

    /// <summary>枚举条件评测：按激活的枚举值与配置模式匹配（大小写不敏感）。</summary>
    public static bool EvaluateEnum(MonitorCondition condition, string actual)
    {
        // Null and padded values both reduce to trimmed text, so a null actual matches an empty
        // expected value, and case is ignored, e.g. " Open " equals "open".
        var equal = string.Equals(actual?.Trim() ?? string.Empty, condition.ExpectedValue?.Trim() ?? string.Empty,
            StringComparison.OrdinalIgnoreCase);
        // Only NotEqual inverts the result; every other operator acts as equality here.
        return condition.Operator == ComparisonOperator.NotEqual ? !equal : equal;
    }

    /// <summary>数值条件评测接口：统一复用 ComparisonOperatorExtensions.Evaluate 判断（单一规则），区间模式另走区间判定。</summary>
    public static bool EvaluateNumber(MonitorCondition condition, double actual)
    {
        if (condition.UseRange)
        {
            // Both bounds are inclusive: with Min 1 and Max 5, the value 5 is in range;
            // RangeOutside flips this so 5 fails and 6 passes.
            var inRange = actual >= condition.Min && actual <= condition.Max;
            return condition.RangeOutside ? !inRange : inRange;
        }

        return condition.Operator.Evaluate(actual, condition.Operand, condition.Precision);
    }

    /// <summary>条件列表匹配模式：all 为 <see cref="SafetyConditionMatchMode.All"/>，any 为 <see cref="SafetyConditionMatchMode.Any"/>（规格文档「条件可为单条件或条件数组」）</summary>
    public static bool Combine(SafetyConditionMatchMode mode, IReadOnlyList<bool> results)
    {
        // A null or empty list yields false in both modes, whereas LINQ's All over an empty
        // sequence would give true.
        if (results is null || results.Count == 0)
            return false;
        return mode == SafetyConditionMatchMode.Any
            ? results.Any(r => r)
            : results.All(r => r);
    }
}

public static class MonitorReactionLevels
{
    /// <summary>安全 Decision → 报警等级（平台默认映射，规则可覆盖 Level）</summary>
    public static AlarmLevel MapDecisionToAlarmLevel(SafetyDecision decision) => decision switch
    {
        SafetyDecision.Allowed => AlarmLevel.Info,
        SafetyDecision.Blocked => AlarmLevel.Warning,
        SafetyDecision.BlockedAndStop => AlarmLevel.Error,
        SafetyDecision.BlockedAndEmergencyStop => AlarmLevel.Fatal,
        _ => AlarmLevel.Info
    };
}
