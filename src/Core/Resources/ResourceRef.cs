namespace BRAVANIA.Core.Resources;

/// <summary>
/// 平台资源引用：资源类型 + 资源 Id（值相等）。
/// JSON 形式与流程参数中的资源值相同：{"$kind":"Resource","kind":…,"id":…}。
/// </summary>
[Newtonsoft.Json.JsonConverter(typeof(BRAVANIA.Flow.Abstractions.Values.ParamValueJsonConverter))]
public readonly record struct ResourceRef(ResourceKind Kind, Guid Id)
{
    /// <summary>未绑定任何资源。</summary>
    public bool IsEmpty => Id == Guid.Empty;
}
