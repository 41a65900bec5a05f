/*
 * Contract for an executable flow node. It has an identity, type and group, an enabled flag and
 * input and output ports, an async ExecuteAsync that returns a FlowNodeResult, and a Validate
 * check.
 */
using BRAVANIA.Flow.Models;

namespace BRAVANIA.Flow.Abstractions;

public interface IFlowNode
{
    Guid Id { get; }
    string Name { get; set; }
    string NodeType { get; }
    string Group { get; }
    bool IsEnabled { get; set; }
    IReadOnlyList<IFlowPort> InputPorts { get; }
    IReadOnlyList<IFlowPort> OutputPorts { get; }
    Task<FlowNodeResult> ExecuteAsync(IFlowContext context, CancellationToken ct = default);
    FlowValidationResult Validate();
}
