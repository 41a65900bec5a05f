/*
 * Lists the engine lifecycle states and gives a control surface to pause, resume and stop.
 * StateChanged reports each new state.
 */
namespace BRAVANIA.Flow.Abstractions;

public enum FlowEngineState
{
    Idle,
    Running,
    Paused,
    Stopped,
    Error
}

public interface IFlowControl
{
    FlowEngineState State { get; }
    Task PauseAsync();
    Task ResumeAsync();
    Task StopAsync();
    event Action<FlowEngineState>? StateChanged;
}
