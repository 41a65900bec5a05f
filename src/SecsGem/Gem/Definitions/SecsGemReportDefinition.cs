namespace BRAVANIA.SecsGem.Gem.Definitions;

public sealed class SecsGemReportDefinition
{
    public uint RptId { get; set; }

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Variable ids as free text, e.g. "1001,1002".
    /// </summary>
    public string VariableIdsText { get; set; } = string.Empty;
}
