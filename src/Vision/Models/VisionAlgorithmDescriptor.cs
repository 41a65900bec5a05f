/*
 * Names an algorithm, its provider and what it can do; all properties are init-only, so they are
 * set only when the descriptor is created.
 */
namespace BRAVANIA.Vision.Models;

/// <summary>
/// 算法描述，提供者按 Capabilities 查找算法。
/// </summary>
public sealed class VisionAlgorithmDescriptor
{
    public string Id { get; init; } = string.Empty;

    public string Name { get; init; } = string.Empty;

    public string Provider { get; init; } = string.Empty;

    public VisionAlgorithmCapability Capabilities { get; init; }

    public IReadOnlyDictionary<string, string> Metadata { get; init; } = new Dictionary<string, string>();
}
