using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Flow.Models;

namespace BRAVANIA.Flow.Abstractions;

/// <summary>
/// 流程节点抽象基类。
///
/// 生命周期调用顺序:
///   1. 构造函数中调用 <see cref="InitializePorts"/>（虚方法，可由子类覆写扩展端口集合）
///   2. <see cref="Validate"/> — 执行期前参数校验，返回校验结果
///   3. <see cref="ExecuteAsync"/> — 实际执行逻辑，返回 FlowNodeResult
/// </summary>
public abstract class FlowNodeBase : IFlowNode
{
    protected readonly ILogService? Logger;

    protected readonly List<FlowPort> _inputPorts = new List<FlowPort>();
    protected readonly List<FlowPort> _outputPorts = new List<FlowPort>();

    public IReadOnlyList<IFlowPort> InputPorts => _inputPorts;
    public IReadOnlyList<IFlowPort> OutputPorts => _outputPorts;

    public Guid Id { get; } = Guid.NewGuid();

    public string Name { get; set; } = string.Empty;

    public abstract string NodeType { get; }

    public abstract string Group { get; }

    public bool IsEnabled { get; set; } = true;

    /// <summary>
    /// Ports are built here, inside the base constructor. This means InitializePorts overrides run
    /// before the derived constructor body, so they must not read fields that body assigns.
    /// </summary>
    protected FlowNodeBase(ILogService? logger = null)
    {
        Logger = logger;
        InitializePorts();
        // A node with no output ports never gets Fail. An existing port named "Fail" (exact,
        // case-sensitive match) is not duplicated.
        if (AutoAddFailPort && _outputPorts.Count > 0)
        {
            // 确保存在唯一的 Fail 端口
            if (!_outputPorts.Any(p => p.Name == "Fail"))
                _outputPorts.Add(new FlowPort("Fail", typeof(object)));
        }
    }

    /// <summary>
    /// 是否自动为输出端口集合补充 "Fail" 端口。
    /// 已显式定义带语义输出端口的网关/分支节点可覆写本属性返回 false。
    /// </summary>
    protected virtual bool AutoAddFailPort => true;

    /// <summary>
    /// 可被子类覆写的端口初始化扩展点。
    /// 默认添加一个必须的输入端口 "In" 与一个输出端口 "Out"。
    /// </summary>
    protected virtual void InitializePorts()
    {
        // The default "In" port is required. "Out" matches the default nextPort used by Success
        // and Simulate.
        _inputPorts.Add(new FlowPort("In", typeof(object), true));
        _outputPorts.Add(new FlowPort("Out", typeof(object)));
    }

    /// <summary>
    /// 执行前参数校验。
    /// </summary>
    public virtual FlowValidationResult Validate()
    {
        // The default has no rules, so a node that does not override this always validates.
        return new FlowValidationResult { IsValid = true };
    }

    public abstract Task<FlowNodeResult> ExecuteAsync(
        IFlowContext context,
        CancellationToken ct = default);

    // ---------- 辅助方法 ----------
    // 子类通过这些方法构造执行结果与日志，保持调用统一。

    /// <summary>
    /// 构造一个成功的节点执行结果。
    /// </summary>
    /// <param name="output">节点输出（可选）。</param>
    /// <param name="nextPort">下一跳输出端口名，默认 "Out"。</param>
    /// <returns>成功的 <see cref="FlowNodeResult"/>。</returns>
    protected FlowNodeResult Success(object? output = null, string nextPort = "Out")
    {
        // NextPortName must match an output port name, because the engine routes by it. The
        // default is "Out".
        return new FlowNodeResult
        {
            Success = true,
            Output = output,
            NextPortName = nextPort
        };
    }

    /// <summary>
    /// 构造一个失败的节点执行结果。
    /// </summary>
    /// <param name="message">错误消息（写入 <see cref="FlowNodeResult.ErrorMessage"/>）。</param>
    /// <param name="nextPort">下一跳输出端口名，默认 null。</param>
    /// <returns>失败的 <see cref="FlowNodeResult"/>。</returns>
    protected FlowNodeResult Failure(string message, string? nextPort = null)
    {
        // A null nextPort means no explicit route on failure. A node that wants failures to follow
        // its auto-added "Fail" port must pass "Fail".
        return new FlowNodeResult
        {
            Success = false,
            ErrorMessage = message,
            NextPortName = nextPort
        };
    }

    /// <summary>
    /// 模拟执行：用于节点在真实能力不可用时进行安全降级。
    /// 默认统一走输出端口 Out，并根据 delayMs 进行等待（可选）。
    /// </summary>
    /// <param name="reason">模拟原因（用于日志）。</param>
    /// <param name="delayMs">可选的模拟等待时间（毫秒），0 表示不等待。</param>
    /// <param name="ct">取消令牌。</param>
    /// <returns>成功的 <see cref="FlowNodeResult"/>；等待被取消时返回失败结果。</returns>
    protected async Task<FlowNodeResult> Simulate(string reason, int delayMs = 0, CancellationToken ct = default)
    {
        Logger?.Info($"[FlowNode {NodeType}] 模拟执行: {reason}");
        // Zero or a negative delay skips the wait entirely and succeeds at once.
        if (delayMs > 0)
        {
            try
            {
                await Task.Delay(delayMs, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation becomes a failed result instead of a thrown exception, unlike
                // WaitUntilAsync.
                return Failure("Simulate cancelled", nextPort: null);
            }
        }
        return Success(output: null, nextPort: "Out");
    }

    /// <summary>
    /// 通用条件等待工具：轮询 <paramref name="condition"/> 直到其返回 true、超时或取消。
    /// </summary>
    /// <param name="condition">终止条件；为 true 立即返回 true。</param>
    /// <param name="timeoutMs">最大等待时间（毫秒），小于 0 视为 0（立即求值一次）。</param>
    /// <param name="pollIntervalMs">轮询间隔（毫秒），默认 50ms。</param>
    /// <param name="ct">取消令牌，取消时抛出 <see cref="OperationCanceledException"/>。</param>
    /// <returns>true 表示条件满足，false 表示超时仍未满足。</returns>
    /// <exception cref="OperationCanceledException">等待过程中被取消。</exception>
    protected static async Task<bool> WaitUntilAsync(
        Func<bool> condition,
        int timeoutMs,
        int pollIntervalMs = 50,
        CancellationToken ct = default)
    {
        if (condition is null) throw new ArgumentNullException(nameof(condition));
        // A negative timeout is clamped to 0. The condition is still evaluated once before the
        // deadline check, so a timeout of 0 means a single probe.
        if (timeoutMs < 0) timeoutMs = 0;
        // A zero or negative interval would spin without delay, so it falls back to 50 ms.
        if (pollIntervalMs <= 0) pollIntervalMs = 50;

        // The deadline uses wall-clock UTC. For example, a timeout of 200 with a poll of 50 gives
        // about five evaluations, at 0, 50, 100, 150 and 200 ms.
        DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);

        while (true)
        {
            ct.ThrowIfCancellationRequested();

            // The condition is checked before the deadline, so a condition that becomes true at
            // the final poll still returns true.
            if (condition())
                return true;

            if (DateTime.UtcNow >= deadline)
                return false;

            // Cancellation during the delay throws OperationCanceledException out of the method,
            // the same as the check at the top of the loop.
            await Task.Delay(pollIntervalMs, ct).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// 安全获取可选服务（用于硬件/外部能力注入）。
    /// 如果获取失败则返回 null，方便子类做 Simulate() 降级处理。
    /// </summary>
    /// <typeparam name="T">服务类型（通常为接口）。</typeparam>
    /// <param name="context">流程上下文。</param>
    /// <param name="caller">调用方标识（用于日志）。</param>
    /// <returns>成功则返回服务实例；失败则返回 null。</returns>
    protected T? TryRequireService<T>(IFlowContext context, [CallerMemberName] string caller = "") where T : class
    {
        // A null context yields null instead of throwing, so callers can fall back to Simulate
        // without a separate guard.
        if (context == null) return null;
        var svc = context.GetService<T>();
        if (svc is null)
        {
            Logger?.Debug($"[FlowNode {NodeType}.{caller}] {typeof(T).Name} 不可用，节点将降级运行");
        }
        return svc;
    }
}
