/*
 * Static definition of one alarm ID: display name, category, default level, message key and text,
 * recovery suggestion and default action. Text fields start empty, the level starts at Warning and
 * the action at Notify.
 */
using BRAVANIA.Core.Enums;

namespace BRAVANIA.Core.Models;

public sealed class AlarmDictionaryEntry
{
    public string AlarmId { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public AlarmLevel Level { get; set; } = AlarmLevel.Warning;
    public string MessageKey { get; set; } = string.Empty;
    public string DefaultText { get; set; } = string.Empty;
    public string RecoverySuggestion { get; set; } = string.Empty;
    public AlarmAction DefaultAction { get; set; } = AlarmAction.Notify;
}
