namespace BRAVANIA.SecsGem.Gem.Models;

/// <summary>
/// One variable as the host sees it; StaticValue is used unless Source is RuntimeProvider.
/// </summary>
public sealed record SecsGemVariableModel(
    uint Vid,
    string Name,
    SecsGemVariableCategory Category,
    string Type,
    string Units,
    SecsGemValueSource Source,
    string StaticValue);
