namespace BRAVANIA.Flow.Models;

public static class FlowLocalVariableDefaults
{
    public const string StationNodeVariablesGroupName = "局部变量组";

    private const string NodeResultMarkerPrefix = "AutoNodeResult:";

    /// <summary>
    /// Returns how many stations received a new group; a null project returns 0 and null stations
    /// are skipped.
    /// </summary>
    public static int EnsureStationNodeVariableGroups(FlowProject project)
    {
        if (project == null)
            return 0;

        var repaired = 0;
        foreach (var station in project.Stations.Where(station => station != null))
        {
            if (EnsureStationNodeVariableGroup(station).Added)
                repaired++;
        }

        return repaired;
    }

    /// <summary>
    /// The count covers only newly added variables, not refreshed descriptions or removed ones.
    /// Markers from all flows of a station are collected before removal, so a node in any flow of
    /// that station keeps its variable.
    /// </summary>
    public static int EnsureStationNodeResultVariables(FlowProject project)
    {
        if (project == null)
            return 0;

        var repaired = 0;
        foreach (var station in project.Stations.Where(station => station != null))
        {
            EnsureStationNodeVariableGroup(station);
            var currentNodeMarkers = station.Flows
                .Where(flow => flow != null)
                .SelectMany(flow => flow.Nodes)
                .Where(node => node != null)
                .Select(node => CreateNodeResultMarker(node.Id))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            foreach (var flow in station.Flows.Where(flow => flow != null))
            {
                foreach (var node in flow.Nodes.Where(node => node != null))
                {
                    if (EnsureNodeResultVariableDefinition(station, flow, node.Id, node.Name, node.NodeType).Added)
                        repaired++;
                }
            }

            RemoveStaleNodeResultVariables(station, currentNodeMarkers);
        }

        return repaired;
    }

    /// <summary>
    /// The name is trimmed and compared without case, so a group whose name differs only in spacing
    /// or case is reused instead of duplicated; the station's lists are created in place when null.
    /// </summary>
    public static (FlowLocalVariable Group, bool Added) EnsureStationNodeVariableGroup(FlowStation station)
    {
        station.LocalVariables ??= new List<FlowLocalVariable>();
        var existing = station.LocalVariables.FirstOrDefault(group =>
            string.Equals(group.Name?.Trim(), StationNodeVariablesGroupName, StringComparison.OrdinalIgnoreCase));
        if (existing != null)
        {
            existing.Variables ??= new List<FlowVariable>();
            return (existing, false);
        }

        var group = new FlowLocalVariable { Name = StationNodeVariablesGroupName };
        // Index 0 places the new group before any user-defined groups.
        station.LocalVariables.Insert(0, group);
        return (group, true);
    }

    /// <summary>
    /// Builds a detached group; it is not added to any station.
    /// </summary>
    public static FlowLocalVariable CreateStationNodeVariableGroup()
        => new() { Name = StationNodeVariablesGroupName };

    public static FlowVariable EnsureNodeResultVariable(FlowStation station, FlowDefinition flow, Guid nodeId, string nodeName, string nodeType, object? value)
    {
        var result = EnsureNodeResultVariableDefinition(station, flow, nodeId, nodeName, nodeType);
        var variable = result.Variable;
        // The type is re-inferred on every call, so a variable that held an int and later receives
        // text becomes "string".
        variable.DataType = InferDataType(value);
        variable.Value = value;
        return variable;
    }

    private static (FlowVariable Variable, bool Added) EnsureNodeResultVariableDefinition(FlowStation station, FlowDefinition flow, Guid nodeId, string nodeName, string nodeType)
    {
        var group = EnsureStationNodeVariableGroup(station).Group;
        group.Variables ??= new List<FlowVariable>();

        var marker = CreateNodeResultMarker(nodeId);
        // Lookup goes by marker in the Description rather than by Name, so the variable is found
        // again even after the node or flow is renamed.
        var variable = group.Variables.FirstOrDefault(v =>
            v.Description?.IndexOf(marker, StringComparison.OrdinalIgnoreCase) >= 0);
        var added = false;
        if (variable == null)
        {
            variable = new FlowVariable
            {
                Name = CreateUniqueNodeResultVariableName(group, flow.Name, nodeName, nodeId),
                DataType = "string",
                Description = CreateNodeResultDescription(flow.Name, nodeName, nodeType, marker)
            };
            group.Variables.Add(variable);
            added = true;
        }
        else
        {
            // Only the description is refreshed with the current flow and node names; the Name
            // chosen at creation is kept.
            variable.Description = CreateNodeResultDescription(flow.Name, nodeName, nodeType, marker);
        }

        return (variable, added);
    }

    public static bool IsAutoNodeResultVariable(FlowVariable variable)
        => variable.Description?.IndexOf(NodeResultMarkerPrefix, StringComparison.OrdinalIgnoreCase) >= 0;

    private static string CreateNodeResultMarker(Guid nodeId)
        => $"{NodeResultMarkerPrefix}{nodeId:D}";

    private static void RemoveStaleNodeResultVariables(FlowStation station, HashSet<string> currentNodeMarkers)
    {
        var group = EnsureStationNodeVariableGroup(station).Group;
        // Removes a variable only when it carries the marker prefix and contains none of the
        // current markers, so user variables in the same group survive. With an empty marker set,
        // as for a station without nodes, All is true and every auto variable in the group is
        // removed.
        group.Variables.RemoveAll(variable =>
        {
            if (!IsAutoNodeResultVariable(variable))
                return false;

            return currentNodeMarkers.All(marker =>
                variable.Description?.IndexOf(marker, StringComparison.OrdinalIgnoreCase) < 0);
        });
    }

    private static string CreateNodeResultDescription(string flowName, string nodeName, string nodeType, string marker)
        => $"节点执行结果: {FirstNonEmpty(flowName, "Flow")}/{FirstNonEmpty(nodeName, nodeType, "Node")}; {marker}";

    /// <summary>
    /// Example: flow "Main" and node "Axis/Home" give "Main.Axis.Home.Result". On a clash the slice
    /// keeps baseName plus a dot and the first 8 hex digits of the node id; if that also clashes, 8
    /// digits of a random Guid are used without a further check.
    /// </summary>
    private static string CreateUniqueNodeResultVariableName(FlowLocalVariable group, string flowName, string nodeName, Guid nodeId)
    {
        var baseName = NormalizeVariableNameSegment(flowName, "Flow") + "." +
                       NormalizeVariableNameSegment(nodeName, "Node") + ".Result";
        if (group.Variables.All(v => !string.Equals(v.Name, baseName, StringComparison.OrdinalIgnoreCase)))
            return baseName;

        var uniqueName = $"{baseName}.{nodeId:N}"[..(baseName.Length + 9)];
        if (group.Variables.All(v => !string.Equals(v.Name, uniqueName, StringComparison.OrdinalIgnoreCase)))
            return uniqueName;
        return $"{baseName}.{Guid.NewGuid():N}"[..(baseName.Length + 9)];
    }

    private static string NormalizeVariableNameSegment(string? value, string fallback)
    {
        // Slashes and backslashes become dots and outer dots are stripped; input such as "//"
        // reduces to empty and falls back.
        var normalized = FirstNonEmpty(value, fallback).Replace('/', '.').Replace('\\', '.').Trim('.');
        return string.IsNullOrWhiteSpace(normalized) ? fallback : normalized;
    }

    /// <summary>
    /// Returns the first non-blank argument, trimmed, or an empty string when all are blank or
    /// null.
    /// </summary>
    private static string FirstNonEmpty(params string?[] values)
    {
        foreach (var value in values)
        {
            if (!string.IsNullOrWhiteSpace(value))
                return value.Trim();
        }

        return string.Empty;
    }

    /// <summary>
    /// Float, double and decimal all map to "double"; null and every unlisted type map to "string".
    /// </summary>
    private static string InferDataType(object? value)
        => value switch
        {
            bool => "bool",
            int => "int",
            long => "long",
            float or double or decimal => "double",
            _ => "string"
        };
}
