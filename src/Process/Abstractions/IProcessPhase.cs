/*
 * Defines a named process phase that runs asynchronously against a phase context and reports
 * success or failure with the time it took. Both factory methods need the caller to supply that
 * duration.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace BRAVANIA.Process.Abstractions;

public interface IProcessPhase
{
    string PhaseName { get; }
    Task<ProcessPhaseResult> ExecuteAsync(ProcessPhaseContext context, CancellationToken ct);
}

public sealed class ProcessPhaseResult
{
    public bool Success { get; init; }
    public string? ErrorMessage { get; init; }
    public TimeSpan Duration { get; init; }

    public static ProcessPhaseResult Ok(TimeSpan duration) => new() { Success = true, Duration = duration };
    public static ProcessPhaseResult Fail(string error, TimeSpan duration) => new() { Success = false, ErrorMessage = error, Duration = duration };
}
