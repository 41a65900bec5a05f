/*
 * Fluent builder that declares allowed transitions; Allow returns the builder, so calls can be
 * chained.
 */
using BRAVANIA.Equipment.States;

namespace BRAVANIA.Equipment.StateMachines;

public interface ITransitionBuilder<TState, TTrigger>
    where TState : struct, Enum
    where TTrigger : struct, Enum
{
    ITransitionBuilder<TState, TTrigger> Allow(TState from, TTrigger trigger, TState to);
}
