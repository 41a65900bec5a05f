/*
 * A plain data holder. EquipmentModuleId is nullable, so a station may have no module, and both
 * lists start empty.
 */
namespace BRAVANIA.Flow.Models;

/// <summary>
/// project.json 中的一个工站：局部变量组与按顺序排列的流程文件名。
/// </summary>
public class FlowStationIndex
{
    public Guid Id { get; set; }
    public Guid? EquipmentModuleId { get; set; }
    public string Name { get; set; } = string.Empty;
    public List<FlowLocalVariable> LocalVariables { get; set; } = new();
    public List<string> FlowFiles { get; set; } = new();
}
