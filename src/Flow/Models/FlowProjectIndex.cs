/*
 * A plain data holder with no behaviour: every string starts empty and every list starts empty, so
 * a new index has no null members to check before filling it.
 */
namespace BRAVANIA.Flow.Models;

/// <summary>
/// 项目文件夹中 project.json 的内容：项目信息、各工站与设备级流程的文件列表、信号-流程映射。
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
    /// <summary>
    /// A new index names its main flow from FlowUiDefaults.MainFlowName, which is "Main".
    /// </summary>
    public string MainFlowName { get; set; } = FlowUiDefaults.MainFlowName;
    public List<string> OpenTabs { get; set; } = new();
    public List<FlowStationIndex> Stations { get; set; } = new();
    public List<string> DeviceFlowFiles { get; set; } = new();
    public List<FlowTriggerMapping> Triggers { get; set; } = new();
}
