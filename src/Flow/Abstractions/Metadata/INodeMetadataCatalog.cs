/*
 * Lookups into the runtime node metadata catalog by node type string or by CLR type, a list of all
 * descriptors, assembly scanning to fill it, and a registry that resolves option providers by
 * name.
 */
using System.Reflection;

namespace BRAVANIA.Flow.Abstractions.Metadata;

/// <summary>
/// 运行时节点元数据目录。
/// </summary>
public interface INodeMetadataCatalog
{
    NodeDescriptor? GetByNodeType(string nodeType);
    NodeDescriptor? GetByClrType(Type clrType);
    IReadOnlyList<NodeDescriptor> All { get; }
    void ScanAssemblies(IEnumerable<Assembly> assemblies);
}

public interface IParamOptionsProviderRegistry
{
    IParamOptionsProvider? Resolve(string name);
}
