/*
 * Immutable-by-convention outcome of a safety check: a decision level, optional message, current
 * value, rule id and payload. IsAllowed is true only when Decision is Allowed, so every other
 * level counts as blocked. Each named factory comes as a pair, one taking a current-value string
 * and one taking a payload dictionary, and all of them end in Create; Denied is only an alias for
 * Blocked. Allowed is a property that builds a new instance on every read, so changing one
 * returned result never affects another, and ViolationTime is stamped with local time at
 * construction even for allowed results.
 */
using System.Collections.Generic;

namespace BRAVANIA.Core.Models;

/// <summary>
/// 安全防护判定结果
/// 提供防护结果与违规原因
/// </summary>
public sealed class SafetyCheckResult
{
    /// <summary>
    /// 安全判定动作等级
    /// </summary>
    public SafetyDecision Decision { get; set; } = SafetyDecision.Allowed;

    /// <summary>
    /// 是否放行
    /// </summary>
    public bool IsAllowed => Decision == SafetyDecision.Allowed;



    /// <summary>
    /// 结果描述消息
    /// </summary>
    public string? Message { get; set; }

    /// <summary>
    /// 当前值
    /// </summary>
    public string? CurrentValue { get; set; }

    /// <summary>
    /// 触发的规则ID
    /// </summary>
    public string? ViolatedRuleId { get; set; }

    /// <summary>
    /// 可选的规则自定义荷载数据
    /// </summary>
    public IReadOnlyDictionary<string, object>? Payload { get; set; }

    /// <summary>
    /// 校验违规时间
    /// </summary>
    public System.DateTime ViolationTime { get; set; } = System.DateTime.Now;

    /// <summary>
    /// 创建放行结果
    /// </summary>
    public static SafetyCheckResult Allowed => new() { Decision = SafetyDecision.Allowed };

    /// <summary>
    /// 创建拒绝级别结果
    /// </summary>
    public static SafetyCheckResult Denied(string message, string? ruleId = null, string? currentValue = null)
        => Blocked(message, ruleId, currentValue);

    /// <summary>
    /// 创建带有自定义负载数据的拒绝级别结果
    /// </summary>
    public static SafetyCheckResult Denied(string message, string? ruleId, IReadOnlyDictionary<string, object>? payload)
        => Blocked(message, ruleId, payload);

    /// <summary>
    /// 创建拦截级别结果
    /// </summary>
    public static SafetyCheckResult Blocked(string message, string? ruleId = null, string? currentValue = null)
        => Create(SafetyDecision.Blocked, message, ruleId, currentValue, null);

    /// <summary>
    /// 创建带有自定义负载数据的拦截级别结果
    /// </summary>
    public static SafetyCheckResult Blocked(string message, string? ruleId, IReadOnlyDictionary<string, object>? payload)
        => Create(SafetyDecision.Blocked, message, ruleId, null, payload);

    /// <summary>
    /// 创建暂停级别结果
    /// </summary>
    public static SafetyCheckResult Pause(string message, string? ruleId = null, string? currentValue = null)
        => Create(SafetyDecision.BlockedAndPause, message, ruleId, currentValue, null);

    /// <summary>
    /// 创建带有自定义负载数据的暂停级别结果
    /// </summary>
    public static SafetyCheckResult Pause(string message, string? ruleId, IReadOnlyDictionary<string, object>? payload)
        => Create(SafetyDecision.BlockedAndPause, message, ruleId, null, payload);

    /// <summary>
    /// 创建静止级别结果
    /// </summary>
    public static SafetyCheckResult Stop(string message, string? ruleId = null, string? currentValue = null)
        => Create(SafetyDecision.BlockedAndStop, message, ruleId, currentValue, null);

    /// <summary>
    /// 创建带有自定义负载数据的静止级别结果
    /// </summary>
    public static SafetyCheckResult Stop(string message, string? ruleId, IReadOnlyDictionary<string, object>? payload)
        => Create(SafetyDecision.BlockedAndStop, message, ruleId, null, payload);

    /// <summary>
    /// 创建故障级别结果
    /// </summary>
    public static SafetyCheckResult Fault(string message, string? ruleId = null, string? currentValue = null)
        => Create(SafetyDecision.BlockedAndFault, message, ruleId, currentValue, null);

    /// <summary>
    /// 创建带有自定义负载数据的故障级别结果
    /// </summary>
    public static SafetyCheckResult Fault(string message, string? ruleId, IReadOnlyDictionary<string, object>? payload)
        => Create(SafetyDecision.BlockedAndFault, message, ruleId, null, payload);

    /// <summary>
    /// 创建急停级别结果
    /// </summary>
    public static SafetyCheckResult EmergencyStop(string message, string? ruleId = null, string? currentValue = null)
        => Create(SafetyDecision.BlockedAndEmergencyStop, message, ruleId, currentValue, null);

    /// <summary>
    /// 创建带有自定义负载数据的急停级别结果
    /// </summary>
    public static SafetyCheckResult EmergencyStop(string message, string? ruleId, IReadOnlyDictionary<string, object>? payload)
        => Create(SafetyDecision.BlockedAndEmergencyStop, message, ruleId, null, payload);

    /// <summary>
    /// Single construction point for all blocked factories; the current-value overloads pass a null
    /// payload and the payload overloads pass a null current value, so a result never has both set
    /// through the factories. A call such as Blocked("m", "r", null) is ambiguous between the two
    /// overloads because null converts equally to string and to the dictionary type, so omit the
    /// third argument or cast it.
    /// </summary>
    private static SafetyCheckResult Create(SafetyDecision decision, string message, string? ruleId, string? currentValue, IReadOnlyDictionary<string, object>? payload)
        => new()
        {
            Decision = decision,
            Message = message,
            ViolatedRuleId = ruleId,
            CurrentValue = currentValue,
            Payload = payload
        };
}
