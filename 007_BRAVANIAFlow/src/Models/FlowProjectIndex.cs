namespace BRAVANIA.Flow.Models;

/// <summary>
/// 项目文件夹中 project.json 的内容：项目信息与各工站的流程文件列表。
/// </summary>
public class FlowProjectIndex
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string MachineTypeId { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public DateTime ModifiedAt { get; set; }
    public string MainFlowName { get; set; } = FlowUiDefaults.MainFlowName;
    public List<string> OpenTabs { get; set; } = new();
    public List<FlowStationIndex> Stations { get; set; } = new();
}
