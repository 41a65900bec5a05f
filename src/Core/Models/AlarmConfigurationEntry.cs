/*
 * Catalog entry pairing an alarm id with its message text.
 */
namespace BRAVANIA.Core.Models;

/// <summary>
/// 告警配置目录条目。
/// </summary>
public sealed class AlarmConfigurationEntry
{
    public string AlarmId { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
}
