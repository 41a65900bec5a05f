namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 单个活动中关键操作的快照。
/// </summary>
public sealed record CriticalOperationSnapshot(
    Guid Id,
    string OperationName,
    string? Target,
    DateTimeOffset StartedAtUtc);

/// <summary>
/// 关键操作注册表门面。执行长耗时任务（如上电自检、设备重连）时，通过此门面入册。
/// </summary>
public interface ICriticalOperationRegistry
{
    /// <summary>
    /// 获取当前所有活动中的关键操作快照。
    /// </summary>
    IReadOnlyList<CriticalOperationSnapshot> GetActiveOperations();

    /// <summary>
    /// 尝试开启一个关键操作并获取租约。使用 using 持有引用会在 Dispose 时自动解除注册。
    /// </summary>
    /// <param name="operationName">操作名称标识。</param>
    /// <param name="target">附加标的（可选）。</param>
    /// <returns>返回 IDisposable 租约，持有期间该操作被注册。</returns>
    IDisposable Enter(string operationName, string? target = null);

    /// <summary>
    /// 零成本尝试：如果已经存在具有相同 operationName 和 target 的活动操作，返回无副作用的租约；
    /// 否则执行 Enter。这确保了固定驱动方法在随时重入包裹时的零开销与设置完整性。
    /// </summary>
    /// <param name="operationName">操作名称标识。</param>
    /// <param name="target">附加标的（可选）。</param>
    /// <returns>返回 IDisposable 租约，如果已存在则 Dispose 不会有任何副作用。</returns>
    IDisposable TryEnter(string operationName, string? target = null);

    /// <summary>
    /// 尝试开启系统静默期（Lifecycle 层级合作契约）。
    /// 成功则返回租约并阻止后续新的关键操作进入，失败则返回当前阻塞操作列表。
    /// </summary>
    bool TryBeginQuiescence(string reason, out IDisposable lease, out IReadOnlyList<CriticalOperationSnapshot> blockers);
}
