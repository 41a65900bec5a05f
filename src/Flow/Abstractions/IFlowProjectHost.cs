/*
 * Holds the current flow project and loads or saves it, from a path or from an in-memory
 * FlowProject, raising ProjectChanged with the project. LoadFlowAsync returns a project read from
 * a path, or null.
 */
using BRAVANIA.Flow.Models;

namespace BRAVANIA.Flow.Abstractions;

public interface IFlowProjectHost
{
    /// <summary>
    /// Nullable here, unlike IFlowEditorService.CurrentProject, so callers must handle the case
    /// where no project is loaded.
    /// </summary>
    FlowProject? CurrentProject { get; }
    string? LastSaveError { get; }
    Task<bool> LoadProjectAsync(string path, CancellationToken ct = default);
    Task<bool> LoadProjectAsync(FlowProject project, CancellationToken ct = default);
    Task<FlowProject?> LoadFlowAsync(string path, CancellationToken ct = default);
    Task<bool> SaveProjectAsync(string? path = null, CancellationToken ct = default);
    Task<bool> SaveProjectAsync(FlowProject project, string? path = null, CancellationToken ct = default);
    event Action<FlowProject>? ProjectChanged;
}
