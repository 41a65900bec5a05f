/*
 * Settable model of one collection event, enabled by default with DataId 1 and RptId 6000, which
 * holds its linked report IDs and variables as unparsed text.
 */
namespace BRAVANIA.SecsGem.Gem.Definitions;

public sealed class SecsGemEventDefinition
{
    public uint CeId { get; set; }

    public bool Enabled { get; set; } = true;

    public string Name { get; set; } = string.Empty;

    public uint DataId { get; set; } = 1;

    public uint RptId { get; set; } = 6000;

    public string LinkedReportIdsText { get; set; } = string.Empty;

    public string VariablesText { get; set; } = string.Empty;
}
