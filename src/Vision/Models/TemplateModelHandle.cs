namespace BRAVANIA.Vision.Models;

/// <summary>
/// 已创建模板的句柄，由创建它的匹配器按 Id 查找。
/// </summary>
public sealed record TemplateModelHandle(
    string Id,
    VisionAlgorithmDescriptor Descriptor,
    IReadOnlyDictionary<string, object?> Metadata);
