using BRAVANIA.Core.Resources;

namespace BRAVANIA.Flow.Models;

/// <summary>
/// 节点参数中找到的一个资源引用及其位置。
/// </summary>
public sealed record FlowResourceReference(ResourceRef Resource, string Location);
