/*
 * Pairs a plugin with its configured and effective enabled flags and an optional disabled reason;
 * the plugin's metadata is read once, at construction.
 */
namespace BRAVANIA.Plugin.SDK;

public sealed class PluginCatalogItem(
    IPluginEntry plugin,
    bool isConfiguredEnabled,
    bool isEffectiveEnabled,
    string? disabledReason)
{
    public IPluginEntry Plugin { get; } = plugin;

    public PluginMetadata Metadata { get; } = plugin.Metadata;

    public bool IsConfiguredEnabled { get; } = isConfiguredEnabled;

    public bool IsEffectiveEnabled { get; } = isEffectiveEnabled;

    public string? DisabledReason { get; } = disabledReason;
}
