namespace BRAVANIA.SecsGem.Gem.Models;

/// <summary>
/// A value as text together with its SECS format code, e.g. ("F4", "23.5").
/// </summary>
public sealed record SecsGemItemValue(string Type, string Value);
