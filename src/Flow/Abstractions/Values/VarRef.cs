/*
 * Holds a reference to a workflow variable as a resource reference and resolves it against a flow
 * context at run time. Resolve looks the variable up by that reference and converts its value to
 * the requested type, or to VarType when none is given. ResolveName asks the context for the
 * variable's name and caches any non-blank result in Path. The extension methods append a suffix
 * to the resolved name and read or write the context variable under that derived name.
 */
using Newtonsoft.Json;
using BRAVANIA.Core.Resources;
using BRAVANIA.Variable.Models;

namespace BRAVANIA.Flow.Abstractions.Values;

/// <summary>
/// 引用运行中的变量池变量。
/// VarRef 只表达“工作流运行上下文中的变量名”，不把具体变量池绑定写死。
/// </summary>
public sealed class VarRef : ParamValue
{

    /// <summary>
    /// 资源 ID。对应通用资源核心中的资源 ID。
    /// </summary>
    public ResourceRef Ref { get; set; }

    /// <summary>
    /// 变量来源。通过资源引用的原始类型来判断。
    /// </summary>
    public VarRefSource Source
    {
        // Only a FlowVariable kind counts as Flow; every other resource kind reports Global.
        get => Ref.Kind == ResourceKind.FlowVariable
            ? VarRefSource.Flow
            : VarRefSource.Global;
        // Keeps the current Id and swaps only the kind, so both Auto and Global become a plain
        // Variable reference.
        set => Ref = value == VarRefSource.Flow
            ? new ResourceRef(ResourceKind.FlowVariable, Ref.Id)
            : new ResourceRef(ResourceKind.Variable, Ref.Id);
    }

    /// <summary>
    /// 最近一次解析得到的变量名。
    /// </summary>
    public string Path { get; set; } = string.Empty;

    /// <summary>
    /// 期望变量类型。未指定期望类型时用于转换变量值。
    /// </summary>
    public VarType VarType { get; set; } = VarType.String;

    public override bool IsEmpty => Ref.IsEmpty;

    /// <summary>
    /// 从上下文变量池解析。若变量池中不存在该变量，则返回 null。
    /// </summary>
    public override object? Resolve(IFlowContext context, VarType? expected = null)
    {
        if (IsEmpty)
            return null;

        var variable = context.GetVariable(Ref);
        // With expected null and VarType left at String, the found variable's value is converted
        // to String.
        return variable == null ? null : BRAVANIA.Variable.Models.Variable.ConvertValue(expected ?? VarType, variable);
    }

    /// <summary>
    /// Each read builds a new instance, so callers can change it without affecting others.
    /// </summary>
    public static VarRef Empty => new();

    public static VarRef Of(ResourceRef resource, VarType varType = VarType.String)
        => new()
        {
            Ref = resource,
            VarType = varType
        };

    /// <summary>
    /// 解析变量名。
    /// </summary>
    /// <remarks>
    /// 解析成功后会将结果保存到 Path。
    /// </remarks>
    public string? ResolveName(IFlowContext context)
    {
        var name = context.ResolveVariableName(Ref);
        // A blank name leaves the earlier Path untouched but is still returned, so
        // ResolveNameOrDisplay falls back only on null.
        if (!string.IsNullOrWhiteSpace(name))
            Path = name;
        return name;
    }

    /// <summary>
    /// 解析变量名，如果解析失败，返回`Ref.ToString()`。
    /// </summary>
    public string ResolveNameOrDisplay(IFlowContext context) => ResolveName(context) ?? Ref.ToString();
}

/// <summary>
/// VarRef 变量来源。
/// </summary>
public enum VarRefSource
{
    /// <summary>
    /// 自动来源。由具体使用处决定默认来源，通常为工作区工作流。
    /// </summary>
    Auto = 0,

    Global = 1,

    /// <summary>
    /// 工作区工作流。
    /// </summary>
    Flow = 2
}

public static class VarRefFlowContextExtensions
{
    /// <summary>
    /// A resolved name "count" with suffix "_max" gives "count_max"; no name gives null.
    /// </summary>
    public static string? ResolveVariableName(this IFlowContext context, VarRef reference, string suffix)
        => context.ResolveVariableName(reference.Ref) is { } name && !string.IsNullOrWhiteSpace(name)
            ? name + suffix
            : null;

    public static void SetVariable(this IFlowContext context, VarRef reference, string suffix, object? value)
    {
        var name = ResolveVariableName(context, reference, suffix);
        if (!string.IsNullOrWhiteSpace(name))
            context.SetVariable(name, value);
    }

    /// <summary>
    /// Uses the suffix overload above, so an unresolved reference returns null without any lookup.
    /// </summary>
    public static object? GetVariable(this IFlowContext context, VarRef reference, string suffix)
        => context.ResolveVariableName(reference, suffix) is { } name && !string.IsNullOrWhiteSpace(name)
            ? context.GetVariable(name)
            : null;
}
