/*
 * Defines one asynchronous action run against a phase context, and the result it reports: a
 * success flag, plus an error message only when the result is built through Fail.
 */
using System.Threading;
using System.Threading.Tasks;

namespace BRAVANIA.Process.Abstractions;

/// <summary>テイクコントロール動作インターフェース。</summary>
public interface IProcessAction
{
    string ActionName { get; }
    Task<ProcessActionResult> ExecuteAsync(ProcessPhaseContext context, CancellationToken ct);
}

public sealed class ProcessActionResult
{
    public bool Success { get; init; }
    public string? ErrorMessage { get; init; }

    public static ProcessActionResult Ok() => new() { Success = true };
    public static ProcessActionResult Fail(string error) => new() { Success = false, ErrorMessage = error };
}
