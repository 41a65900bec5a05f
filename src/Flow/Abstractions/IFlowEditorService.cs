/*
 * Editor-side facade over the current flow project. It creates projects, plain or from a template,
 * and loads, opens and saves them. It also runs one flow or all flows, and pauses, resumes or
 * stops runs.
 */
using BRAVANIA.Flow.Models;

namespace BRAVANIA.Flow.Abstractions;

public interface IFlowEditorService
{
    FlowProject CurrentProject { get; }
    string? LastSaveError { get; }
    /// <summary>
    /// ProjectChanged carries the new FlowProject, so listeners need not read CurrentProject again.
    /// </summary>
    event Action<FlowProject> ProjectChanged;
    Task<bool> NewProjectAsync(string? projectName = null, CancellationToken ct = default);
    IReadOnlyList<IFlowProjectTemplateProvider> GetAvailableProjectTemplates();
    Task<bool> NewProjectFromTemplateAsync(string templateId, CancellationToken ct = default);
    Task<bool> LoadProjectAsync(FlowProject project, CancellationToken ct = default);
    Task<bool> OpenProjectAsync(string path, CancellationToken ct = default);
    /// <summary>
    /// A null path leaves the save location to the implementation.
    /// </summary>
    Task<bool> SaveProjectAsync(string? path = null, CancellationToken ct = default);
    Task<bool> SaveProjectAsync(FlowProject project, string? path = null, CancellationToken ct = default);
    Task<FlowResult> RunAsync(FlowRunRequest request, CancellationToken ct = default);
    Task<FlowResult> RunAllAsync(CancellationToken ct = default);
    Task PauseAsync();
    Task ResumeAsync();
    Task StopAsync();
}
