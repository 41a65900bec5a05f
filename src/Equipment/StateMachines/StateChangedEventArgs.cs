/*
 * Typed state-change payload raised by StateMachine.Fire, carrying the trigger name and a UTC
 * timestamp.
 */
namespace BRAVANIA.Equipment.StateMachines;

/// <summary>
/// 状态变更事件参数。
/// </summary>
public sealed class StateChangedEventArgs<TState> : EventArgs
    where TState : struct, Enum
{
    public TState OldState { get; }

    public TState NewState { get; }

    public string Trigger { get; }

    public DateTimeOffset TimestampUtc { get; }

    public StateChangedEventArgs(TState oldState, TState newState, string trigger, DateTimeOffset? timestampUtc = null)
    {
        OldState = oldState;
        NewState = newState;
        // A null trigger is stored as an empty string, and a missing timestamp takes the UTC time
        // at construction.
        Trigger = trigger ?? string.Empty;
        TimestampUtc = timestampUtc ?? DateTimeOffset.UtcNow;
    }
}
