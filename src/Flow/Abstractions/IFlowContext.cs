/*
 * Per-run context handed to nodes. It carries the flow's id and name, a name-keyed variable
 * dictionary, the variable and log services, the loaded project and a string execution stack.
 * Nodes read and write variables through it, either by plain name or by ResourceRef.
 */
using BRAVANIA.Core.Abstractions;
using BRAVANIA.Core.Resources;
using BRAVANIA.Flow.Models;

namespace BRAVANIA.Flow.Abstractions;

public interface IFlowContext
{
    Guid FlowId { get; }
    IDictionary<string, object> Variables { get; }
    BRAVANIA.Variable.Abstractions.IVariableService VariableService { get; }
    ILogService Logger { get; }
    FlowProject Project { get; }
    string CurrentFlowName { get; }
    System.Collections.Generic.Stack<string> ExecutionStack { get; }
    T? GetVariable<T>(string name);
    object? GetVariable(string name);
    /// <summary>
    /// Turns a ResourceRef into the name of the variable it is bound to. ResourceValue and the
    /// ResourceRef extension methods build on this and treat a null or blank result as unbound.
    /// </summary>
    string? ResolveVariableName(ResourceRef reference);
    object? GetVariable(ResourceRef reference);
    T? GetVariable<T>(ResourceRef reference);
    void SetVariable<T>(string name, T value);
    void SetVariable(string name, object value);
    void SetVariable(ResourceRef reference, object value);
    T? GetService<T>() where T : class;
    void ReportProgress(double progress, long elapsedMs = 0, long totalMs = 0, string? message = null);
}
