namespace BRAVANIA.SecsGem.Gem.Models;

/// <summary>
/// A report id with the variable ids it reports, in order.
/// </summary>
public sealed record SecsGemReportModel(uint RptId, string Name, IReadOnlyList<uint> VidList);
