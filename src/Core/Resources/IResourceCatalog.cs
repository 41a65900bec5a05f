namespace BRAVANIA.Core.Resources;

/// <summary>
/// 资源引用解析 / 列举的统一入口。
/// </summary>
public interface IResourceCatalog
{
    /// <summary>解析为用于界面显示的名字。</summary>
    string GetDisplayName(in ResourceRef r);

    /// <summary>资源当前是否可解析。</summary>
    bool Exists(in ResourceRef r);

    /// <summary>列举某种类型的资源（按作用域可选过滤；<c>scope == null</c> 不过滤）。</summary>
    IReadOnlyList<ResourceRef> List(ResourceKind kind, ResourceScope? scope = null);
}
