namespace BRAVANIA.Flow.Models;

/// <summary>
/// 节点执行生命周期事件的载荷。
/// </summary>
public class FlowNodeEventArgs : EventArgs
{
}
