/*
 * Runs flows described by a FlowRunRequest, either as a single run returning a FlowResult or as a
 * batch returning a FlowBatchResult.
 */
using BRAVANIA.Flow.Models;

namespace BRAVANIA.Flow.Abstractions;

public interface IFlowRunner
{
    Task<FlowResult> RunAsync(FlowRunRequest request, CancellationToken ct = default);
    Task<FlowBatchResult> RunBatchAsync(FlowRunRequest request, CancellationToken ct = default);
}
