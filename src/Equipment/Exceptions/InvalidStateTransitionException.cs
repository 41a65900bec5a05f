/*
 * Thrown when a trigger has no transition from the current state; the state and trigger are kept
 * as properties and shown in the message.
 */
namespace BRAVANIA.Equipment.Exceptions;

/// <summary>当前状态下触发器没有对应转移时抛出的异常。</summary>
public sealed class InvalidStateTransitionException : InvalidOperationException
{
    public InvalidStateTransitionException(object state, string trigger)
        : base($"状态 {state} 下不允许触发 {trigger}")
    {
        State = state;
        Trigger = trigger;
    }

    public object State { get; }

    public string Trigger { get; }
}
