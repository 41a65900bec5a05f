/*
 * Exposes a read-only, indexed list of plugin catalog entries.
 */
namespace BRAVANIA.Plugin.SDK;

public interface IPluginCatalog
{
    IReadOnlyList<PluginCatalogItem> Items { get; }
}
