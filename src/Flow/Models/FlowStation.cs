/*
 * Station model grouping several flows with their own station-level variable groups, optionally
 * linked to an equipment module by id.
 */
namespace BRAVANIA.Flow.Models;

/// <summary>
/// 工站：多流程容器，例如 Station_01。
/// </summary>
public class FlowStation
{
    public Guid? EquipmentModuleId { get; set; }
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;

    /// <summary>此工站下的流程列表。</summary>
    public List<FlowDefinition> Flows { get; set; } = new();

    /// <summary>工站级局部变量组。</summary>
    public List<FlowLocalVariable> LocalVariables { get; set; } = new();
}
