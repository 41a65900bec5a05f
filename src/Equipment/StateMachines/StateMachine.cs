/*
 * Thread-safe state machine with enum states and string triggers, used by the equipment, module
 * and station machines. Configure adds or replaces a (from, trigger) entry. Fire follows one entry
 * or throws InvalidStateTransitionException, and StateChanged is raised after the lock is
 * released.
 */
using BRAVANIA.Equipment.Exceptions;

namespace BRAVANIA.Equipment.StateMachines;

/// <summary>
/// 通用线程安全状态机实现。转移表用 <see cref="Dictionary{TKey,TValue}"/> + <c>(from, trigger)</c>
/// 作 Key，插入读取均为 O(1)。
/// </summary>
public class StateMachine<TState> : IStateMachine<TState>
    where TState : struct, Enum
{
    private readonly Dictionary<(TState From, string Trigger), TState> _transitions = [];
    private readonly object _lock = new();
    private TState _currentState;

    public StateMachine(TState initialState)
    {
        _currentState = initialState;
    }

    public TState CurrentState
    {
        get { lock (_lock) { return _currentState; } }
    }

    public event EventHandler<StateChangedEventArgs<TState>>? StateChanged;

    /// <summary>
    /// Null or empty triggers are rejected, and a repeated (from, trigger) pair overwrites its
    /// target. Configure does not take _lock.
    /// </summary>
    public void Configure(TState from, string trigger, TState to)
    {
        if (string.IsNullOrEmpty(trigger))
        {
            throw new ArgumentException("Trigger 不能为空", nameof(trigger));
        }

        _transitions[(from, trigger)] = to;
    }

    /// <summary>判断当前状态是否可转移到目标状态。</summary>
    public bool CanTransition(TState target)
    {
        lock (_lock)
        {
            // Scans every entry, so unlike Fire its cost grows with the table size. With the
            // default table, for example, CanTransition(Aborted) from Running is true and
            // CanTransition(Resetting) is false.
            foreach (KeyValuePair<(TState From, string Trigger), TState> entry in _transitions)
            {
                (TState from, TState to) = (entry.Key.From, entry.Value);
                if (EqualityComparer<TState>.Default.Equals(from, _currentState)
                    && EqualityComparer<TState>.Default.Equals(to, target))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public void Fire(string trigger)
    {
        TState newState, oldState;
        lock (_lock)
        {
            if (!_transitions.TryGetValue((_currentState, trigger), out newState))
            {
                // An unknown pair throws and leaves the state unchanged.
                throw new InvalidStateTransitionException(_currentState, trigger);
            }
            oldState = _currentState;
            _currentState = newState;
        }
        StateChanged?.Invoke(this, new StateChangedEventArgs<TState>(oldState, newState, trigger));
    }
}
