/*
 * Runtime descriptors served by the node metadata catalog. A NodeDescriptor lists a node's
 * parameters as ParamDescriptors, each tied to its PropertyInfo and carrying editor hints such as
 * kind, group, order, options, range and visibility. Choices come either from static
 * ParamOptionInfo entries or from a named IParamOptionsProvider. That provider is queried with a
 * ParamOptionsQuery holding the node instance, the parameter and filter text.
 * FlowNodeSettingsDescriptor describes a node's dedicated settings editor and its sizing.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using BRAVANIA.Core.Resources;

namespace BRAVANIA.Flow.Abstractions.Metadata;

public sealed class ParamDescriptor
{
    public string NodeType { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// The default! initializer only silences the nullable warning; Property stays null until it is
    /// assigned.
    /// </summary>
    public PropertyInfo Property { get; set; } = default!;
    public Type ClrType { get; set; } = typeof(object);
    public string? Label { get; set; }
    public int Order { get; set; }
    /// <summary>
    /// Same "General" default as ParamAttribute.Group, so unset groups from both sources land
    /// together.
    /// </summary>
    public string Group { get; set; } = "General";
    public ParamKind Kind { get; set; }
    public ResourceKind? ResourceKind { get; set; }
    public Type? TargetType { get; set; }
    public string? TargetTypeFrom { get; set; }
    public string? OptionsProvider { get; set; }
    public IReadOnlyList<ParamOptionInfo>? StaticOptions { get; set; }
    public ParamRangeAttribute? Range { get; set; }
    public string? VisibleWhen { get; set; }
    public string? Description { get; set; }
    public bool Required { get; set; }
    public bool ReadOnly { get; set; }

    /// <summary>
    /// Falls back to Name when Label is null, empty or whitespace. For example, Label " " with Name
    /// "Speed" displays "Speed".
    /// </summary>
    public string DisplayLabel => string.IsNullOrWhiteSpace(Label) ? Name : Label!;
}

public sealed class ParamOptionInfo
{
    public string Value { get; set; } = string.Empty;
    public string? Label { get; set; }
    public string? Icon { get; set; }
    public string? Description { get; set; }
    public IReadOnlyDictionary<string, object?>? Metadata { get; set; }

    /// <summary>
    /// A blank or missing Label shows the raw Value instead.
    /// </summary>
    public string DisplayLabel => string.IsNullOrWhiteSpace(Label) ? Value : Label!;
}

public sealed class NodeDescriptor
{
    public string NodeType { get; set; } = string.Empty;
    public string Group { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public Type ClrType { get; set; } = typeof(object);
    public string? Icon { get; set; }
    /// <summary>
    /// Starts as an empty array, so GroupedParameters works on a node with no parameters.
    /// </summary>
    public IReadOnlyList<ParamDescriptor> Parameters { get; set; } = Array.Empty<ParamDescriptor>();
    public FlowNodeSafetyPolicy SafetyPolicy { get; set; }
    public FlowNodeSettingsDescriptor? Settings { get; set; }

    /// <summary>
    /// Sorts by Order first, then groups, and GroupBy keeps first-appearance order. So groups
    /// follow their lowest-Order member and stay sorted inside. For example, General 0, IO 1 and
    /// General 2 give General [0, 2] then IO [1]. OrderBy is stable, so ties keep list order.
    /// </summary>
    public IEnumerable<IGrouping<string, ParamDescriptor>> GroupedParameters =>
        Parameters.OrderBy(p => p.Order).GroupBy(p => p.Group);
}

public sealed class FlowNodeSettingsDescriptor
{
    public string EditorKey { get; set; } = string.Empty;
    public string? Title { get; set; }
    /// <summary>
    /// Same 860 by 640 and flag defaults as FlowNodeSettingsAttribute.
    /// </summary>
    public double PreferredWidth { get; set; } = 860;
    public double PreferredHeight { get; set; } = 640;
    public bool RequiresStoppedEngine { get; set; } = true;
    public bool AllowRightPanelQuickEdit { get; set; } = true;
}

public interface IParamOptionsProvider
{
    /// <summary>
    /// Identifies the provider. IParamOptionsProviderRegistry.Resolve takes such a name and returns
    /// a provider or null.
    /// </summary>
    string Name { get; }
    IReadOnlyList<ParamOptionInfo> Provide(ParamOptionsQuery query);
}

public sealed class ParamOptionsQuery
{
    /// <summary>
    /// Every member is nullable, so providers must cope with a query that has no node, no parameter
    /// or no filter.
    /// </summary>
    public object? NodeInstance { get; set; }
    public ParamDescriptor? Parameter { get; set; }
    public string? Filter { get; set; }
}
