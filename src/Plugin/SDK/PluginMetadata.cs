namespace BRAVANIA.Plugin.SDK;

/// <summary>
/// 插件元数据；Id 是 Plugins:EnabledById 中的键。
/// </summary>
public sealed class PluginMetadata
{
    public string Id { get; init; } = string.Empty;

    public string Name { get; init; } = string.Empty;

    public string Version { get; init; } = "1.0.0";
}
