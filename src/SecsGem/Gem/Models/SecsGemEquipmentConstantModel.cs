namespace BRAVANIA.SecsGem.Gem.Models;

/// <summary>
/// One equipment constant; values and bounds are text parsed by Type.
/// </summary>
public sealed record SecsGemEquipmentConstantModel(
    uint Ecid,
    string Name,
    string Type,
    string Units,
    string DefaultValue,
    string CurrentValue,
    string MinimumValue,
    string MaximumValue);
