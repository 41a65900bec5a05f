/*
 * Carries a single settable name, empty by default rather than null.
 */
namespace BRAVANIA.Core.Resources;

/// <summary>
/// 资源列举范围。
/// </summary>
public sealed class ResourceScope
{
    public string Name { get; set; } = string.Empty;
}
