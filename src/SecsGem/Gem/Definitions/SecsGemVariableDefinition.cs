namespace BRAVANIA.SecsGem.Gem.Definitions;

public sealed class SecsGemVariableDefinition
{
    public uint Svid { get; set; }

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Current value as text, parsed by Type; a host write (S1F5) replaces it.
    /// </summary>
    public string Value { get; set; } = string.Empty;

    public string Type { get; set; } = "U4";

    public string Units { get; set; } = string.Empty;

    public bool Writable { get; set; }
}
