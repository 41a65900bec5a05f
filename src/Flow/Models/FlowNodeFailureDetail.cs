using System;

namespace BRAVANIA.Flow.Models;

/// <summary>
/// 流程节点失败的结构化快照。
///
/// 由 <see cref="Events.FlowNodeFailedEvent"/> 携带发出，供订阅方（监控、诊断、通知）消费。
/// </summary>
public class FlowNodeFailureDetail
{
    /// <summary>发生失败的节点 ID</summary>
    public Guid NodeId { get; set; }

    /// <summary>所属流程名称（无则为空串）</summary>
    public string FlowName { get; set; } = string.Empty;

    /// <summary>失败节点名称</summary>
    public string NodeName { get; set; } = string.Empty;

    /// <summary>失败节点类型标识</summary>
    public string NodeType { get; set; } = string.Empty;

    /// <summary>事件发生时间（UTC）</summary>
    public DateTime TimestampUtc { get; set; } = DateTime.UtcNow;

    /// <summary>失败消息（如异常消息）</summary>
    public string Message { get; set; } = string.Empty;

    /// <summary>异常堆栈字符串；非异常失败（仅返回失败结果）时为 null</summary>
    public string? Stack { get; set; }
}
