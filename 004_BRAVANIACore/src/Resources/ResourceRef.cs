namespace BRAVANIA.Core.Resources;

/// <summary>
/// 平台资源引用：资源类型 + 资源 Id（值相等）。
/// </summary>
public readonly record struct ResourceRef(ResourceKind Kind, Guid Id)
{
    /// <summary>未绑定任何资源。</summary>
    public bool IsEmpty => Id == Guid.Empty;
}
