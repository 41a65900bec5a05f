/*
 * Attributes that node classes and their properties carry as editor metadata. ParamAttribute marks
 * a property as a parameter with label, group, order, kind and other hints. ParamOptionAttribute
 * can repeat to list fixed choices, and ParamRangeAttribute gives numeric bounds with step and
 * unit. FlowNodeSettingsAttribute names a dedicated settings editor for the class. Their members
 * mirror ParamDescriptor, ParamOptionInfo and FlowNodeSettingsDescriptor.
 */
using BRAVANIA.Core.Resources;

namespace BRAVANIA.Flow.Abstractions.Metadata;

/// <summary>
/// Auto, the ParamAttribute default, is 0, and the next members count up to Union as 5. Resource is
/// pinned to 7, leaving 6 unused, so Resource keeps its stored number even if members are inserted
/// before it.
/// </summary>
public enum ParamKind
{
    Auto,
    Literal,
    Enum,
    NodeOutRef,
    Expression,
    Union,
    Resource = 7
}

/// <summary>
/// Inherited = true lets a node subclass pick up its base class's settings editor.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
public sealed class FlowNodeSettingsAttribute : Attribute
{
    public FlowNodeSettingsAttribute(string editorKey)
    {
        EditorKey = editorKey;
    }

    public string EditorKey { get; }
    public string? Title { get; set; }
    public double PreferredWidth { get; set; } = 860;
    public double PreferredHeight { get; set; } = 640;
    public bool RequiresStoppedEngine { get; set; } = true;
    public bool AllowRightPanelQuickEdit { get; set; } = true;
}

[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public sealed class ParamAttribute : Attribute
{
    public string? Label { get; set; }
    public string Group { get; set; } = "General";
    public int Order { get; set; }
    public ParamKind Kind { get; set; } = ParamKind.Auto;
    /// <summary>
    /// Non-nullable here, so an unset attribute yields the enum's default value, while
    /// ParamDescriptor.ResourceKind is nullable.
    /// </summary>
    public ResourceKind Resource { get; set; }
    public Type? TargetType { get; set; }
    public string? TargetTypeFrom { get; set; }
    public string? OptionsProvider { get; set; }
    public string? VisibleWhen { get; set; }
    public string? Description { get; set; }
    public bool Required { get; set; }
    public bool ReadOnly { get; set; }
}

/// <summary>
/// AllowMultiple = true: each ParamOptionAttribute on a property adds one choice.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
public sealed class ParamOptionAttribute : Attribute
{
    public ParamOptionAttribute(string value)
    {
        Value = value;
    }

    /// <summary>
    /// Chains to the one-argument constructor to set Value, then sets Label.
    /// </summary>
    public ParamOptionAttribute(string value, string label) : this(value)
    {
        Label = label;
    }

    public string Value { get; }
    public string? Label { get; set; }
    public string? Icon { get; set; }
    public string? Description { get; set; }
}

[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public sealed class ParamRangeAttribute : Attribute
{
    /// <summary>
    /// Bounds are stored as given, without reordering or validation.
    /// </summary>
    public ParamRangeAttribute(double min, double max)
    {
        Min = min;
        Max = max;
    }

    public double Min { get; }
    public double Max { get; }
    public double Step { get; set; } = 1;
    public string? Unit { get; set; }
}
