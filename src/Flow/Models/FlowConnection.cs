namespace BRAVANIA.Flow.Models;

/// <summary>
/// 两个节点端口之间的连线。
/// </summary>
public class FlowConnection
{
}
