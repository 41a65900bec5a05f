using System;

namespace BRAVANIA.Flow.Abstractions;

/// <summary>
/// 暴露流程执行时的运行状态操作的静态入口。
///
/// 这些状态操作由宿主提供实现，再通过此静态入口注入到引擎与节点。
/// </summary>
public static class FlowRuntimeState
{
    /// <summary>
    /// 流程运行时状态出口抽象；由宿主提供实现。
    /// </summary>
    public static IFlowRuntimeStatePublisher? Publisher { get; set; }

    /// <summary>
    /// 运行时事件重置句柄：由宿主设置。
    /// </summary>
    public static Action? ResetEventHandles { get; set; }

    /// <summary>
    /// 调用重置句柄，并通过状态发布出口清空运行时事件。
    /// </summary>
    public static void ResetEvents()
    {
        // The host handle runs first, then the publisher clears its events. Either one may be
        // unset, and an unset one is skipped silently.
        ResetEventHandles?.Invoke();
        Publisher?.ClearEvents();
    }
}
