/*
 * Settable model of one alarm definition: it is enabled by default, its strings start empty rather
 * than null, and its associated variable list starts empty.
 */
namespace BRAVANIA.SecsGem.Gem.Definitions;

public sealed class SecsGemAlarmDefinition
{
    public uint AlId { get; set; }

    public bool Enabled { get; set; } = true;

    public string Name { get; set; } = string.Empty;

    public string AlarmText { get; set; } = string.Empty;

    public string SourceAlarmId { get; set; } = string.Empty;

    public List<uint> AssociatedVariableIds { get; set; } = [];
}
