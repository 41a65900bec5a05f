/*
 * Production-level control over many flows. It runs flows selected by category in a chosen batch
 * mode, and starts, resets, stops, pauses and resumes production. It also runs a single flow by id
 * and looks up a provider's process debug flow.
 */
using BRAVANIA.Flow.Models;

namespace BRAVANIA.Flow.Abstractions;

public interface IFlowOrchestrationService
{
    /// <summary>
    /// The categories params array comes after the token, so a caller must pass a token or default
    /// before listing categories.
    /// </summary>
    Task<FlowBatchResult> RunByCategoryAsync(FlowBatchExecutionMode mode, CancellationToken cancellationToken = default, params FlowCategory[] categories);
    Task<FlowBatchResult> StartProductionAsync(CancellationToken cancellationToken = default);
    Task<FlowBatchResult> ResetProductionAsync(CancellationToken cancellationToken = default);
    Task StopProductionAsync(CancellationToken cancellationToken = default);
    Task PauseProductionAsync(CancellationToken cancellationToken = default);
    Task ResumeProductionAsync(CancellationToken cancellationToken = default);
    FlowDefinition? FindProcessDebugFlow(string providerName);
    Task<FlowResult> RunFlowAsync(Guid flowId, CancellationToken cancellationToken = default);
}
