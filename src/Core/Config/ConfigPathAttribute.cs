/*
 * Names the settings section an options class binds to; JsonConfigService uses the type name when
 * the attribute is absent.
 */
namespace BRAVANIA.Core.Config;

/// <summary>
/// 配置段路径，冒号分隔层级（如 "IO:DI"）。
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class ConfigPathAttribute(string path) : Attribute
{
    public string Path { get; } = path;
}
