/*
 * Copies the items into a list once at construction, so later changes to the source aren't
 * reflected.
 */
namespace BRAVANIA.Plugin.SDK;

public sealed class PluginCatalog(IEnumerable<PluginCatalogItem> items) : IPluginCatalog
{
    public IReadOnlyList<PluginCatalogItem> Items { get; } = items.ToList();
}
