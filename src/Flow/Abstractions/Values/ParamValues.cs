/*
 * Parameter values that nodes resolve at run time against an IFlowContext. ParamValue is the base,
 * with a shared None instance and subclasses for literals, another node's output port, resource
 * references and expression text. Literals, port references and variable resources convert to an
 * expected VarType when one is passed. Port outputs are read from context variables under a
 * "__port/{node id}/{port}" key. Variable resources go through GetVariable(ResourceRef) or
 * ResolveVariableName. Helpers add a variable type lookup and suffixed variable names.
 */
using BRAVANIA.Core.Resources;
using BRAVANIA.Variable.Models;

namespace BRAVANIA.Flow.Abstractions.Values;

/// <summary>
/// 节点参数值的统一抽象。
/// </summary>
[Newtonsoft.Json.JsonConverter(typeof(ParamValueJsonConverter))]
public abstract class ParamValue
{
    /// <summary>
    /// A non-null expected asks for conversion to that VarType. With null, literals use their own
    /// Type and references return the raw value.
    /// </summary>
    public abstract object? Resolve(IFlowContext context, VarType? expected = null);
    public abstract bool IsEmpty { get; }

    public static ParamValue None => NoneValue.Instance;
}

/// <summary>
/// The private constructor keeps this a singleton, reached only through ParamValue.None.
/// </summary>
internal sealed class NoneValue : ParamValue
{
    public static readonly NoneValue Instance = new();
    private NoneValue() { }
    public override object? Resolve(IFlowContext context, VarType? expected = null) => null;
    public override bool IsEmpty => true;
}

public sealed class LiteralValue : ParamValue
{
    public VarType Type { get; set; } = VarType.String;
    public object? Value { get; set; }
    /// <summary>
    /// Empty only when Value is null; an empty string still counts as set.
    /// </summary>
    public override bool IsEmpty => Value is null;

    public override object? Resolve(IFlowContext context, VarType? expected = null)
    {
        if (Value is null) return null;
        // expected wins over the stored Type. For example, a String literal "5" resolved with
        // expected Int goes through ConvertValue(Int, "5").
        return VariableValueConverter.ConvertValue(expected ?? Type, Value);
    }

    public static LiteralValue Of(VarType type, object? value) => new() { Type = type, Value = value };
    public static LiteralValue OfBool(bool v) => new() { Type = VarType.Bool, Value = v };
    public static LiteralValue OfInt(int v) => new() { Type = VarType.Int, Value = v };
    public static LiteralValue OfLong(long v) => new() { Type = VarType.Long, Value = v };
    public static LiteralValue OfDouble(double v) => new() { Type = VarType.Double, Value = v };
    /// <summary>
    /// Passing null produces an empty literal.
    /// </summary>
    public static LiteralValue OfString(string? v) => new() { Type = VarType.String, Value = v };
}

public sealed class NodeOutRef : ParamValue
{
    public Guid NodeId { get; set; }
    public string PortName { get; set; } = "Out";
    /// <summary>
    /// Guid.Empty marks an unset port reference.
    /// </summary>
    public override bool IsEmpty => NodeId == Guid.Empty;

    public override object? Resolve(IFlowContext context, VarType? expected = null)
    {
        if (IsEmpty) return null;
        // With the default PortName the key is "__port/<node id>/Out", so whoever stores a port
        // output must use this exact format.
        var key = $"__port/{NodeId}/{PortName}";
        var raw = context.GetVariable(key);
        // A missing value, or no expected type, returns the stored object unconverted.
        if (raw is null || expected is null) return raw;
        return VariableValueConverter.ConvertValue(expected.Value, raw);
    }
}

/// <summary>
/// 引用资源；工程变量与流程变量在执行时解析为值。
/// </summary>
public sealed class ResourceValue : ParamValue
{
    public ResourceRef Ref { get; set; }

    public override bool IsEmpty => Ref.IsEmpty;

    public override object? Resolve(IFlowContext context, VarType? expected = null)
    {
        if (IsEmpty) return null;

        // Project/flow variables are addressed by ResourceRef, resolved via context.GetVariable(ResourceRef)
        if (Ref.Kind is ResourceKind.Variable or ResourceKind.FlowVariable)
        {
            // The context maps the reference to a value, and null passes straight through, so an
            // unset variable reads as null.
            var raw = context.GetVariable(Ref);
            if (raw is null) return null;
            return expected is { } type ? VariableValueConverter.ConvertValue(type, raw) : raw;
        }

        // Other resource kinds are returned as the reference itself
        return Ref;
    }

    /// <summary>
    /// Builds a new instance on every access, unlike the shared ParamValue.None.
    /// </summary>
    public static ResourceValue Empty => new();
    public static ResourceValue Of(ResourceRef resource) => new() { Ref = resource };

    /// <summary>
    /// 通过引擎上下文找到当前资源绑定的变量名。
    /// </summary>
    public string ResolveNameOrDisplay(IFlowContext context)
    {
        // Falls back to the reference's own text when the context finds no bound variable name, so
        // unbound references still have something to display.
        return context.ResolveVariableName(Ref) ?? Ref.ToString();
    }
    
    public VarType ResolveVarType(IFlowContext context)
        => ResourceValueVariableHelpers.ResolveVarType(this, context);
}

public static class ResourceValueVariableHelpers
{
    /// <summary>
    /// Works out a referenced variable's VarType. It gives String when the reference is empty, is
    /// of another kind, or cannot be matched.
    /// </summary>
    public static VarType ResolveVarType(ResourceValue value, IFlowContext context)
    {
        if (value.IsEmpty) return VarType.String;

        if (value.Ref.Kind == ResourceKind.Variable)
        {
            // For a project variable, the id finds a snapshot and the snapshot's path finds the
            // definition with its Type. A missing service, snapshot or definition gives String.
            var service = context.VariableService;
            var snapshot = service?.GetById(value.Ref.Id);
            return snapshot is { } s
                ? service!.GetDefinition(s.Path)?.Type ?? VarType.String
                : VarType.String;
        }

        if (value.Ref.Kind == ResourceKind.FlowVariable)
        {
            context.Project.EnsureFlowVariableIds();
            // Matches on the flow variable's Id. A missing Variable or DataType passes null to
            // ToVarType, which gives String.
            return ToVarType(context.Project.EnumerateFlowVariables()
                        .FirstOrDefault(item => item.Variable?.Id == value.Ref.Id)
                        .Variable?.DataType);
        }
        return VarType.String;
    }

    /// <summary>
    /// Trims and lowercases first, so " Boolean " maps to Bool. Decimal, double and float all map
    /// to Double, and null or unknown text maps to String.
    /// </summary>
    private static VarType ToVarType(string? dataType)
    {
        return dataType?.Trim().ToLowerInvariant() switch
        {
            "bool" or "boolean" => VarType.Bool,
            "int" => VarType.Int,
            "long" => VarType.Long,
            "decimal" or "double" or "float" => VarType.Double,
            _ => VarType.String
        };
    }
}

/// <summary>
/// Suffix variants append text to the resolved base name, so base "Result" with suffix "_Len"
/// becomes "Result_Len".
/// </summary>
public static class ResourceRefFlowContextExtensions
{
    /// <summary>
    /// 将 ResourceRef 解析为变量名并拼接后缀。
    /// </summary>
    public static string? ResolveVariableName(this IFlowContext context, ResourceRef reference, string suffix)
    {
        var baseName = context.ResolveVariableName(reference);
        // A null or blank base name yields null rather than the suffix on its own.
        return string.IsNullOrWhiteSpace(baseName) ? null : baseName + suffix;
    }

    public static void SetVariable(this IFlowContext context, ResourceRef reference, string suffix, object? value)
    {
        var name = context.ResolveVariableName(reference, suffix);
        // The write is skipped silently when the reference has no bound name.
        if (!string.IsNullOrWhiteSpace(name)) context.SetVariable(name, value);
    }

    /// <summary>
    /// The ResourceValue overloads unwrap Ref and forward to the ResourceRef forms.
    /// </summary>
    public static void SetVariable(this IFlowContext context, ResourceValue reference, object? value)
        => context.SetVariable(reference.Ref, value);

    public static void SetVariable(this IFlowContext context, ResourceValue reference, string suffix, object? value)
        => context.SetVariable(reference.Ref, suffix, value);

    public static object? GetVariable(this IFlowContext context, ResourceRef reference, string suffix)
    {
        var name = context.ResolveVariableName(reference, suffix);
        // Unbound references read as null instead of reading a suffix-only name.
        return string.IsNullOrWhiteSpace(name) ? null : context.GetVariable(name);
    }
}

public sealed class ExpressionValue : ParamValue
{
    public string Text { get; set; } = string.Empty;
    /// <summary>
    /// Whitespace-only text counts as empty.
    /// </summary>
    public override bool IsEmpty => string.IsNullOrWhiteSpace(Text);

    /// <summary>
    /// Returns the text unevaluated and ignores expected, even when IsEmpty is true.
    /// </summary>
    public override object? Resolve(IFlowContext context, VarType? expected = null)
    {
        return Text;
    }
}
