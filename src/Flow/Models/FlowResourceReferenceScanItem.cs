using BRAVANIA.Core.Resources;

namespace BRAVANIA.Flow.Models;

/// <summary>
/// 一个缺失的资源及引用它的所有位置。
/// </summary>
public sealed record FlowResourceReferenceScanItem(ResourceRef Resource, List<string> Locations);
