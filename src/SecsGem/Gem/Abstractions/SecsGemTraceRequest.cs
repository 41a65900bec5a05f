/*
 * Carries one trace setup: ID, sample period, sample count, group size and status variable IDs.
 */
namespace BRAVANIA.SecsGem.Gem.Abstractions;

public sealed record SecsGemTraceRequest(
    uint TraceId,
    TimeSpan Period,
    uint TotalSamples,
    uint ReportGroupSize,
    IReadOnlyList<uint> StatusSvids);
