namespace BRAVANIA.Core.Resources;

/// <summary>
/// 资源提供者 — 按资源类型分治的解析 / 列举实现。
/// </summary>
public interface IResourceProvider
{
    /// <summary>是否处理该资源类型。</summary>
    bool Handles(ResourceKind kind);

    /// <summary>列举本类型的全部 / 指定作用域的资源。</summary>
    IReadOnlyList<ResourceRef> List(ResourceKind kind, ResourceScope? scope);

    /// <summary>解析单个资源为显示名。</summary>
    string GetDisplayName(in ResourceRef r);

    /// <summary>资源是否存在。</summary>
    bool Exists(in ResourceRef r);
}
