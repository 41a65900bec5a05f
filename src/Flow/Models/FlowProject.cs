/*
 * Top-level project model holding device flows not tied to a station, stations with their own
 * flows and variable groups, global variable groups, trigger mappings and saved tab order. The
 * JsonIgnore members are computed views or runtime state left out of Newtonsoft.Json output. Flow
 * lookups search DeviceFlows before stations, in list order, and the category filters return an
 * empty list when no categories are passed. EnumerateFlowVariables is the shared walk over all
 * variable stores that AllFlowVariables and EnsureFlowVariableIds build on.
 */
using Newtonsoft.Json;

namespace BRAVANIA.Flow.Models;

/// <summary>
/// 流程项目(顶层容器):包含设备级流程 + 工站 + 全局变量组。
/// </summary>
public class FlowProject
{
    /// <summary>
    /// Unlike EnumerateFlowVariables, this view does not skip null groups or variables.
    /// </summary>
    [JsonIgnore]
    public IEnumerable<FlowVariable> AllGlobalVariables => GlobalVariables.SelectMany(g => g.Variables);

    [JsonIgnore]
    public IEnumerable<FlowVariable> AllFlowVariables => EnumerateFlowVariables().Select(item => item.Variable);

    /// <summary>
    /// Runtime selection only; it is not saved and is null after loading.
    /// </summary>
    [JsonIgnore]
    public FlowStation? CurrentStation { get; set; }

    /// <summary>
    /// Lazily yields device flows first, then each station's flows in order, with no null
    /// filtering.
    /// </summary>
    [JsonIgnore]
    public IEnumerable<FlowDefinition> AllFlows
    {
        get
        {
            foreach (var flow in DeviceFlows) yield return flow;
            foreach (var station in Stations)
                foreach (var flow in station.Flows) yield return flow;
        }
    }

    /// <summary>
    /// The first match wins, so a device flow shadows a station flow with the same Id.
    /// </summary>
    public FlowDefinition? FindFlow(Guid flowId)
    {
        var flow = DeviceFlows.Find(x => x.Id == flowId);
        if (flow is not null) return flow;
        foreach (var s in Stations)
        {
            var f = s.Flows.Find(x => x.Id == flowId);
            if (f is not null) return f;
        }
        return null;
    }

    /// <summary>
    /// Searches stations only; a device-level flow id returns null.
    /// </summary>
    public FlowStation? FindStationByFlow(Guid flowId)
        => Stations.Find(s => s.Flows.Exists(f => f.Id == flowId));

    public IReadOnlyList<FlowDefinition> GetDeviceFlowsByCategory(params FlowCategory[] categories)
    {
        // Null or empty input returns an empty array rather than every flow.
        if (categories == null || categories.Length == 0)
            return Array.Empty<FlowDefinition>();

        var categorySet = new HashSet<FlowCategory>(categories);
        return DeviceFlows
            .Where(flow => categorySet.Contains(flow.Category))
            .ToList();
    }

    public IReadOnlyList<FlowDefinition> GetStationFlowsByCategory(params FlowCategory[] categories)
    {
        if (categories == null || categories.Length == 0)
            return Array.Empty<FlowDefinition>();

        var categorySet = new HashSet<FlowCategory>(categories);
        return Stations
            .SelectMany(station => station.Flows)
            .Where(flow => categorySet.Contains(flow.Category))
            .ToList();
    }

    public IReadOnlyList<FlowDefinition> GetFlowsByCategory(params FlowCategory[] categories)
    {
        if (categories == null || categories.Length == 0)
            return Array.Empty<FlowDefinition>();

        var categorySet = new HashSet<FlowCategory>(categories);
        return AllFlows
            .Where(flow => categorySet.Contains(flow.Category))
            .ToList();
    }

    public IReadOnlyList<Guid> GetFlowIdsByCategory(params FlowCategory[] categories)
        => GetFlowsByCategory(categories)
            .Select(flow => flow.Id)
            .ToList();

    /// <summary>
    /// Gives every variable that lacks an Id a new Guid and returns how many changed, so a repeated
    /// call returns 0.
    /// </summary>
    public int EnsureFlowVariableIds()
    {
        var repaired = 0;
        foreach (var variable in EnumerateFlowVariables().Select(item => item.Variable))
        {
            if (variable.Id != Guid.Empty)
                continue;

            variable.Id = Guid.NewGuid();
            repaired++;
        }

        return repaired;
    }

    /// <summary>
    /// Paths are "Global.Group.Var" for global groups, "Device.Flow.Var" for device flow locals,
    /// "Station.Group.Var" for station groups and "Station.Flow.Var" for station flow locals. Null
    /// stations, groups, flows and variables are skipped, and a station group and flow with the
    /// same name yield the same prefix.
    /// </summary>
    public IEnumerable<(FlowVariable Variable, string Path)> EnumerateFlowVariables()
    {
        foreach (var group in GlobalVariables.Where(group => group is not null))
        {
            foreach (var variable in group.Variables.Where(variable => variable is not null))
            {
                yield return (variable, JoinName("Global", group.Name, variable.Name));
            }
        }

        foreach (var flow in DeviceFlows.Where(flow => flow is not null))
        {
            foreach (var item in flow.LocalVariables.Where(pair => pair.Value is not null))
            {
                yield return (item.Value, JoinName("Device", flow.Name, item.Value.Name));
            }
        }

        foreach (var station in Stations.Where(station => station is not null))
        {
            foreach (var group in station.LocalVariables.Where(group => group is not null))
            {
                foreach (var variable in group.Variables.Where(variable => variable is not null))
                {
                    yield return (variable, JoinName(station.Name, group.Name, variable.Name));
                }
            }

            foreach (var flow in station.Flows.Where(flow => flow is not null))
            {
                foreach (var item in flow.LocalVariables.Where(pair => pair.Value is not null))
                {
                    yield return (item.Value, JoinName(station.Name, flow.Name, item.Value.Name));
                }
            }
        }
    }

    /// <summary>
    /// Blank segments are dropped and the rest trimmed, so ("Global", "", "Speed") gives
    /// "Global.Speed"; all blank gives "Unnamed".
    /// </summary>
    private static string JoinName(params string[] segments)
    {
        var clean = segments
            .Where(segment => !string.IsNullOrWhiteSpace(segment))
            .Select(segment => segment.Trim())
            .ToArray();

        return clean.Length == 0 ? "Unnamed" : string.Join(".", clean);
    }

    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public string Path { get; set; } = string.Empty;
    public string Version { get; set; } = "1.0.0";
    public string Description { get; set; } = string.Empty;
    public string MachineTypeId { get; set; } = string.Empty;
    /// <summary>
    /// Both timestamps default to local time at construction.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    public DateTime ModifiedAt { get; set; } = DateTime.Now;

    /// <summary>设备级流程（不绑定工站）。</summary>
    public List<FlowDefinition> DeviceFlows { get; set; } = new();

    /// <summary>工站列表（每个工站下含多个流程）。</summary>
    public List<FlowStation> Stations { get; set; } = new();

    /// <summary>全局变量组。</summary>
    public List<FlowLocalVariable> GlobalVariables { get; set; } = new();

    /// <summary>主流程名称。</summary>
    public string MainFlowName { get; set; } = FlowUiDefaults.MainFlowName;

    /// <summary>信号-流程映射表。</summary>
    public List<FlowTriggerMapping> Triggers { get; set; } = new();

    /// <summary>已保存的 FlowTabs 标签页恢复顺序。</summary>
    public List<string> OpenTabs { get; set; } = new();
}
