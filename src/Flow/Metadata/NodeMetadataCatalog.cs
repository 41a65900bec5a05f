/*
 * Builds and caches node descriptors by reflecting over assemblies. Each concrete FlowNodeBase
 * subclass that carries FlowNodeAttribute becomes a NodeDescriptor listing its parameter
 * properties, static options, range and settings. Descriptors are indexed twice, by NodeType
 * string and by CLR type, so a node can be looked up either from a saved type name or from a live
 * instance's type. Each assembly is scanned at most once per catalog instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BRAVANIA.Flow.Abstractions;
using BRAVANIA.Flow.Abstractions.Metadata;

namespace BRAVANIA.Flow.Metadata;

public sealed class NodeMetadataCatalog : INodeMetadataCatalog
{
    /// <summary>
    /// Keyed ordinally, so "Delay" and "delay" are distinct node types.
    /// </summary>
    private readonly ConcurrentDictionary<string, NodeDescriptor> _byNodeType = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<Type, NodeDescriptor> _byClrType = new();
    /// <summary>
    /// Used as a concurrent set of scanned assemblies; the byte value is ignored.
    /// </summary>
    private readonly ConcurrentDictionary<Assembly, byte> _scanned = new();

    /// <summary>
    /// Returns a snapshot array, so later scans do not change an array that was already returned.
    /// </summary>
    public IReadOnlyList<NodeDescriptor> All => _byNodeType.Values.ToArray();

    /// <summary>
    /// 通过节点类型标识查找已注册的节点描述（如 "WaferGetter" → NodeDescriptor）。
    /// </summary>
    public NodeDescriptor? GetByNodeType(string nodeType)
        => _byNodeType.TryGetValue(nodeType, out var d) ? d : null;

    /// <summary>
    /// 通过节点的 CLR 类型查找已注册的节点描述。
    /// </summary>
    public NodeDescriptor? GetByClrType(Type clrType)
        => _byClrType.TryGetValue(clrType, out var d) ? d : null;

    /// <summary>
    /// 扫描给定程序集，提取所有标记了 <see cref="FlowNodeAttribute"/> 的节点类并构建目录条目。
    /// </summary>
    public void ScanAssemblies(IEnumerable<Assembly> assemblies)
    {
        foreach (var asm in assemblies)
        {
            // TryAdd fails for an assembly already seen, so scanning the same assembly again is a
            // no-op, including across threads.
            if (!_scanned.TryAdd(asm, 0)) continue;
            foreach (var type in SafeGetTypes(asm))
            {
                if (!typeof(FlowNodeBase).IsAssignableFrom(type) || type.IsAbstract) continue;
                var attr = type.GetCustomAttribute<FlowNodeAttribute>();
                if (attr is null) continue;

                var descriptor = BuildDescriptor(type, attr);
                // A later type with the same NodeType replaces the earlier entry here, while the
                // earlier type keeps its own descriptor in the CLR-type map.
                _byNodeType[descriptor.NodeType] = descriptor;
                _byClrType[type] = descriptor;
            }
        }
    }

    private static NodeDescriptor BuildDescriptor(Type type, FlowNodeAttribute attr)
    {
        var parameters = new List<ParamDescriptor>();
        // A property becomes a parameter only if it is public, instance-level, readable, writable
        // and carries ParamAttribute; all others are skipped.
        foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            var paramAttr = prop.GetCustomAttribute<ParamAttribute>();
            if (paramAttr is null || !prop.CanRead || !prop.CanWrite) continue;

            // An empty option list is stored as null in StaticOptions, so consumers check for null
            // rather than for zero length.
            var opts = prop.GetCustomAttributes<ParamOptionAttribute>()
                .Select(o => new ParamOptionInfo
                {
                    Value = o.Value,
                    Label = o.Label,
                    Icon = o.Icon,
                    Description = o.Description
                })
                .ToArray();

            var range = prop.GetCustomAttribute<ParamRangeAttribute>();

            // A blank Group falls back to "General". ResourceKind is copied only when Kind is
            // Resource and is null otherwise, even if Resource was set.
            parameters.Add(new ParamDescriptor
            {
                NodeType = attr.NodeType,
                Name = prop.Name,
                Property = prop,
                ClrType = prop.PropertyType,
                Label = paramAttr.Label,
                Group = string.IsNullOrWhiteSpace(paramAttr.Group) ? "General" : paramAttr.Group,
                Order = paramAttr.Order,
                Kind = paramAttr.Kind,
                ResourceKind = paramAttr.Kind == ParamKind.Resource ? paramAttr.Resource : null,
                TargetType = paramAttr.TargetType,
                TargetTypeFrom = paramAttr.TargetTypeFrom,
                OptionsProvider = paramAttr.OptionsProvider,
                StaticOptions = opts.Length > 0 ? opts : null,
                Range = range,
                VisibleWhen = paramAttr.VisibleWhen,
                Description = paramAttr.Description,
                Required = paramAttr.Required,
                ReadOnly = paramAttr.ReadOnly
            });
        }

        // Settings stays null when the class has no FlowNodeSettingsAttribute.
        var settingsAttr = type.GetCustomAttribute<FlowNodeSettingsAttribute>();

        // An explicit SafetyPolicy wins. None is treated as unset and replaced by inference from
        // NodeType and Group, so a class cannot force None when inference gives Optional or
        // Required.
        return new NodeDescriptor
        {
            NodeType = attr.NodeType,
            Group = attr.Group,
            DisplayName = attr.DisplayName,
            Icon = attr.Icon,
            SafetyPolicy = attr.SafetyPolicy == FlowNodeSafetyPolicy.None
                ? FlowNodeSafetyPolicyInference.Infer(attr.NodeType, attr.Group)
                : attr.SafetyPolicy,
            Settings = settingsAttr is null ? null : new FlowNodeSettingsDescriptor
            {
                EditorKey = settingsAttr.EditorKey,
                Title = settingsAttr.Title,
                PreferredWidth = settingsAttr.PreferredWidth,
                PreferredHeight = settingsAttr.PreferredHeight,
                RequiresStoppedEngine = settingsAttr.RequiresStoppedEngine,
                AllowRightPanelQuickEdit = settingsAttr.AllowRightPanelQuickEdit
            },
            ClrType = type,
            Parameters = parameters
        };
    }

    private static IEnumerable<Type> SafeGetTypes(Assembly asm)
    {
        try
        {
            return asm.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            // If some types fail to load, the loaded ones are still scanned; the failed slots come
            // back null and are filtered out.
            return ex.Types.Where(t => t is not null)!;
        }
    }
}
