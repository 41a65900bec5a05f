/*
 * Settable mapping from an event type and key to a CEID and an alarm ID, enabled by default, with
 * strings starting empty.
 */
namespace BRAVANIA.SecsGem.Gem.Definitions;

public sealed class SecsGemBusinessEventMapping
{
    public uint CeId { get; set; }

    public string EventType { get; set; } = string.Empty;

    public string EventKey { get; set; } = string.Empty;

    public uint AlarmId { get; set; }

    public bool Enabled { get; set; } = true;
}
