namespace BRAVANIA.Flow.Abstractions;

/// <summary>
/// 运行时状态的出口抽象。
///
/// 引擎执行流程时通过它通知宿主应用当前状态；宿主应用负责提供实现。
/// </summary>
public partial interface IFlowRuntimeStatePublisher
{
    /// <summary>流程引擎状态变更。</summary>
    void NotifyEngineStateChanged(FlowEngineState state);

    /// <summary>清空由引擎发布的运行时事件。</summary>
    void ClearEvents();
}
