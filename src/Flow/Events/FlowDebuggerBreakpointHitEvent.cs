using BRAVANIA.Core.Events;
using BRAVANIA.Flow.Debugging;

namespace BRAVANIA.Flow.Events;

/// <summary>
/// 流程引擎断点命中事件。
///
/// 携带 <see cref="BreakpointHitEventArgs"/> 通过事件中心发布，供订阅者消费。
/// 此处仅定义事件载荷类型，不含订阅逻辑。
/// </summary>
public sealed class FlowDebuggerBreakpointHitEvent : BRAVANIAEventBase
{
    /// <summary>
    /// The args object is stored as given, without a copy or a null check, so subscribers see the
    /// same instance the publisher built.
    /// </summary>
    public FlowDebuggerBreakpointHitEvent(BreakpointHitEventArgs args)
    {
        Args = args;
    }

    /// <summary>
    /// 断点命中事件的核心载荷，含节点 ID、流程名称、节点名称以及是否为调试步进停止。
    /// </summary>
    public BreakpointHitEventArgs Args { get; }
}
