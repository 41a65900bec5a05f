using Autofac;

namespace BRAVANIA.Core.Hosting;

/// <summary>
/// 生命周期阶段。
/// 顺序枚举明确记录宿主生命周期中的当前里程碑。
/// </summary>
public enum HostLifecyclePhase
{
    /// <summary>
    /// Order matters: members follow the lifecycle milestones in sequence, so new phases must be
    /// inserted where they occur.
    /// </summary>
    ContainerBuilt,
    PluginsInitialized,
    PluginsStarted,
    ApplicationReady,
    Stopping,
    Stopped
}

/// <summary>
/// BRAVANIA 宿主契约。
/// </summary>
public interface ISDMHost : IDisposable
{
    /// <summary>
    /// State reports the host's run status; HostLifecyclePhase tracks the finer milestones.
    /// </summary>
    BRAVANIAHostState State { get; }
    ILifetimeScope Container { get; }

    /// <summary>
    /// 启动宿主。
    /// </summary>
    Task StartAsync(CancellationToken ct = default);

    /// <summary>
    /// 通知应用已就绪。
    /// </summary>
    Task NotifyApplicationReadyAsync(CancellationToken ct = default);

    /// <summary>
    /// 停机。
    /// </summary>
    Task StopAsync(CancellationToken ct = default);
}

/// <summary>
/// BRAVANIA 宿主状态枚举。
/// </summary>
public enum BRAVANIAHostState
{
    NotStarted,
    Starting,
    Running,
    Stopping,
    Stopped,
    /// <summary>
    /// Faulted sits outside the normal start-to-stop sequence.
    /// </summary>
    Faulted
}
