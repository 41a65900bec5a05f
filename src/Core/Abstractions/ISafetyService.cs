using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BRAVANIA.Core.Models;

namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 统一的安全检查服务接口。
/// </summary>
public interface ISafetyService
{
    /// <summary>
    /// 评估动作是否允许。
    /// </summary>
    Task<SafetyCheckResult> EvaluateAsync(
        SafetyContext context,
        CancellationToken ct = default);

    /// <summary>
    /// 注册规则。
    /// </summary>
    void RegisterRule(ISafetyRule rule);

    /// <summary>
    /// 注销规则。
    /// </summary>
    void UnregisterRule(string ruleId);

    /// <summary>
    /// 获取所有规则。
    /// </summary>
    IReadOnlyList<ISafetyRule> GetAllRules();

    /// <summary>
    /// 列出安全监控显示所需的运行时条件上下文。
    /// </summary>
    IReadOnlyList<SafetyContext> GetMonitoringContexts();
}
