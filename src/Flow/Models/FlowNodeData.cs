/*
 * Each new node gets a fresh random Id, and its parameters start as an empty name-to-value map.
 */
namespace BRAVANIA.Flow.Models;

/// <summary>
/// 流程中保存的一个节点：标识、名称、节点类型与参数值。
/// </summary>
public class FlowNodeData
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public string NodeType { get; set; } = string.Empty;
    public Dictionary<string, object?> Parameters { get; set; } = new();
}
