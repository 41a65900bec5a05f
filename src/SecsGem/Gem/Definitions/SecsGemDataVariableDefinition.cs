/*
 * Settable model of one data variable, whose ValueSource defaults to "FixedConstant" and Type to
 * "U4", with its other strings starting empty rather than null.
 */
namespace BRAVANIA.SecsGem.Gem.Definitions;

public sealed class SecsGemDataVariableDefinition
{
    public uint DvId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Value { get; set; } = string.Empty;

    public string ValueSource { get; set; } = "FixedConstant";

    public string ValueVariablePath { get; set; } = string.Empty;

    public string Type { get; set; } = "U4";

    public string Units { get; set; } = string.Empty;
}
