using System.Threading;
using System.Threading.Tasks;
using BRAVANIA.Core.Models;

namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 定义安全规则接口。
/// </summary>
public interface ISafetyRule : System.IDisposable
{
    /// <summary>
    /// 规则唯一标识。
    /// </summary>
    string RuleId { get; }

    /// <summary>
    /// 规则展示名称。
    /// </summary>
    string DisplayName { get; }

    /// <summary>
    /// 规则分类。
    /// </summary>
    string Category { get; }

    /// <summary>
    /// 启动规则。
    /// </summary>
    Task StartAsync(CancellationToken ct);

    /// <summary>
    /// 停止规则。
    /// </summary>
    Task StopAsync(CancellationToken ct);

    /// <summary>
    /// 评估安全条件并返回结果。
    /// 当条件不满足时返回详细的错误信息。
    /// </summary>
    Task<SafetyCheckResult> EvaluateAsync(SafetyContext context, CancellationToken ct = default);
}
