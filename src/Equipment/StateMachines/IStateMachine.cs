/*
 * Generic contract for a state machine over an enum: it checks whether a transition is possible,
 * fires triggers given as strings and raises an event on each state change.
 */
using BRAVANIA.Equipment.States;

namespace BRAVANIA.Equipment.StateMachines;

public interface IStateMachine<TState> where TState : struct, Enum
{
    TState CurrentState { get; }

    bool CanTransition(TState target);

    void Fire(string trigger);

    event EventHandler<StateChangedEventArgs<TState>> StateChanged;
}
