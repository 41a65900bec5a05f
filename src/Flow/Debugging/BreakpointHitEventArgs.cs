/*
 * Immutable payload for a breakpoint hit that identifies the stopped node by id, flow name and
 * node name; IsStepStop flags a stop made while stepping.
 */
using System;

namespace BRAVANIA.Flow.Debugging;

/// <summary>
/// 断点命中事件载荷。
/// </summary>
public sealed class BreakpointHitEventArgs : EventArgs
{
    public Guid NodeId { get; }
    public string FlowName { get; }
    public string NodeName { get; }
    public bool IsStepStop { get; }

    public BreakpointHitEventArgs(Guid nodeId, string flowName, string nodeName, bool isStepStop)
    {
        NodeId = nodeId;
        FlowName = flowName;
        NodeName = nodeName;
        IsStepStop = isStepStop;
    }
}
