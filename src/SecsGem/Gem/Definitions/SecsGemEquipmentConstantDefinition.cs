/*
 * Settable model of one equipment constant, whose type defaults to "U4" and current-value source
 * to "FixedConstant". Its default, current, minimum and maximum values are kept as strings that
 * start empty, so nothing here parses or range-checks them.
 */
namespace BRAVANIA.SecsGem.Gem.Definitions;

public sealed class SecsGemEquipmentConstantDefinition
{
    public uint EcId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Type { get; set; } = "U4";

    public string Units { get; set; } = string.Empty;

    public string DefaultValue { get; set; } = string.Empty;

    public string CurrentValue { get; set; } = string.Empty;

    public string CurrentValueSource { get; set; } = "FixedConstant";

    public string CurrentValueVariablePath { get; set; } = string.Empty;

    public string MinimumValue { get; set; } = string.Empty;

    public string MaximumValue { get; set; } = string.Empty;
}
