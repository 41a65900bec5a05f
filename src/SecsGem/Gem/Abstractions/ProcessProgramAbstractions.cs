/*
 * Declares a process program record and an async store that finds, lists, saves and deletes
 * programs by ID.
 */
namespace BRAVANIA.SecsGem.Gem.Abstractions;

public sealed record ProcessProgramRecord(string PpId, string Body, DateTime UpdatedAt);

public interface IProcessProgramStore
{
    Task<ProcessProgramRecord?> FindAsync(string ppid, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<ProcessProgramRecord>> ListAsync(CancellationToken cancellationToken = default);
    Task SaveAsync(string ppid, string body, CancellationToken cancellationToken = default);
    /// <summary>
    /// DeleteAsync reports its outcome as a bool.
    /// </summary>
    Task<bool> DeleteAsync(string ppid, CancellationToken cancellationToken = default);
}
