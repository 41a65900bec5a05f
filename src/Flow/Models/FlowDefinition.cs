/*
 * Plain data models for one flow: its nodes, connections, visual groups and keyed local variables,
 * plus a mapping that ties a variable path and trigger value to a flow id, and a sized group box
 * that lists the ids of the nodes it contains.
 */
namespace BRAVANIA.Flow.Models;

public class FlowDefinition
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public FlowCategory Category { get; set; }

    /// <summary>
    /// Excluded from Newtonsoft.Json serialization, so this status is never saved and starts at its
    /// default after every load.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public FlowWorkflowStatus RuntimeStatus { get; set; }

    public List<FlowNodeData> Nodes { get; set; } = new();
    public List<FlowConnection> Connections { get; set; } = new();
    public List<FlowGroupData> Groups { get; set; } = new();
    /// <summary>
    /// FlowProject.EnumerateFlowVariables reads only the values here and builds their paths from
    /// each value's Name, not from the dictionary key.
    /// </summary>
    public Dictionary<string, FlowVariable> LocalVariables { get; set; } = new();
}

public class FlowTriggerMapping
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public string VariablePath { get; set; } = string.Empty;
    public string TriggerValue { get; set; } = string.Empty;
    public Guid FlowId { get; set; }
    public int DebounceMs { get; set; } = 200;
    public bool Enabled { get; set; } = true;
    public bool RisingEdgeOnly { get; set; }
}

public class FlowGroupData
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Header { get; set; } = FlowUiDefaults.DefaultGroupHeader;
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; } = 300;
    public double Height { get; set; } = 200;
    public List<Guid> ChildNodeIds { get; set; } = new();
}
