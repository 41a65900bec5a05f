/*
 * Event types published through the shared event base class. Each one wraps a single payload that
 * is set once in its constructor and exposed read-only. The events cover node executing and
 * executed, node progress, node failure detail, cycle restart, engine state, project change and
 * run start. Subscribers consume the payload without the event doing any work of its own.
 */
using BRAVANIA.Core.Events;
using BRAVANIA.Flow.Abstractions;
using BRAVANIA.Flow.Models;

namespace BRAVANIA.Flow.Events;

// =========================
// Flow Node Events
// =========================

public sealed class FlowNodeExecutingEvent : BRAVANIAEventBase
{
    /// <summary>
    /// 节点正在执行（调度 / 生命周期事件）。
    /// </summary>
    public FlowNodeExecutingEvent(FlowNodeEventArgs node)
    {
        Node = node;
    }

    /// <summary>
    /// The executing and executed events share this payload type, so subscribers tell the phase
    /// apart by the event type rather than by the payload.
    /// </summary>
    public FlowNodeEventArgs Node { get; }
}

public sealed class FlowNodeExecutedEvent : BRAVANIAEventBase
{
    /// <summary>
    /// 节点执行完成（调度 / 生命周期事件）。
    /// </summary>
    public FlowNodeExecutedEvent(FlowNodeEventArgs node)
    {
        Node = node;
    }

    public FlowNodeEventArgs Node { get; }
}

public sealed class FlowNodeProgressChangedEvent : BRAVANIAEventBase
{
    /// <summary>
    /// 节点进度变化（执行过程事件）。
    /// </summary>
    public FlowNodeProgressChangedEvent(FlowNodeProgressArgs progress)
    {
        Progress = progress;
    }

    public FlowNodeProgressArgs Progress { get; }
}

public sealed class FlowNodeFailedEvent : BRAVANIAEventBase
{
    /// <summary>
    /// 节点执行失败。携带结构化失败详情（含异常堆栈），便于订阅方直接消费。
    /// </summary>
    public FlowNodeFailedEvent(FlowNodeFailureDetail failure)
    {
        Failure = failure;
    }

    public FlowNodeFailureDetail Failure { get; }
}

/// <summary>
/// Carries the flow id, flow name and start node id of a cycle that is restarting.
/// </summary>
public sealed class FlowCycleRestartingEvent : BRAVANIAEventBase
{
    public FlowCycleRestartingEvent(FlowCycleRestartEventArgs cycle)
    {
        Cycle = cycle;
    }

    public FlowCycleRestartEventArgs Cycle { get; }
}

public sealed class FlowEngineStateChangedEvent : BRAVANIAEventBase
{
    /// <summary>
    /// 引擎状态变更（执行过程事件）。
    /// </summary>
    public FlowEngineStateChangedEvent(FlowEngineState state)
    {
        State = state;
    }

    public FlowEngineState State { get; }
}

public sealed class FlowProjectChangedEvent : BRAVANIAEventBase
{
    /// <summary>
    /// 流程工程变更。
    /// </summary>
    public FlowProjectChangedEvent(FlowProject project)
    {
        Project = project;
    }

    public FlowProject Project { get; }
}

/// <summary>
/// Carries the whole run request, so subscribers can use IsBatch to tell a batch of flows from a
/// single-flow run and can read the run mode.
/// </summary>
public sealed class FlowRunStartingEvent : BRAVANIAEventBase
{
    public FlowRunStartingEvent(FlowRunRequest request)
    {
        Request = request;
    }

    public FlowRunRequest Request { get; }
}
