/*
 * Generic state machine whose states and triggers are both enums, built from a transition table
 * that the subclass fills in Configure during construction. Fire looks up the (current state,
 * trigger) pair and applies Guard. It then runs the exit and enter hooks and stores the new state,
 * all under one lock, and raises Changed after releasing it. SyncState overwrites the state
 * without hooks or event.
 */
using BRAVANIA.Equipment.Exceptions;

namespace BRAVANIA.Equipment.StateMachines;

/// <summary>默认最小设备状态机契约实现。</summary>
public abstract class DeviceStateMachine<TState, TTrigger> : IDeviceStateMachine
    where TState : struct, Enum
    where TTrigger : struct, Enum
{
    /// <summary>
    /// Filled through TransitionBuilder in the constructor; Transitions returns this same
    /// dictionary, not a copy.
    /// </summary>
    private readonly Dictionary<(TState From, TTrigger Trigger), TState> _transitions = [];
    private readonly object _gate = new();
    private TState _current;

    protected DeviceStateMachine(string machineId, string domain, string displayName, TState initialState)
    {
        if (string.IsNullOrWhiteSpace(machineId))
        {
            throw new ArgumentException("MachineId 不能为空", nameof(machineId));
        }
        if (string.IsNullOrWhiteSpace(domain))
        {
            throw new ArgumentException("Domain 不能为空", nameof(domain));
        }

        MachineId = machineId;
        Domain = domain;
        DisplayName = string.IsNullOrWhiteSpace(displayName) ? machineId : displayName;
        _current = initialState;
        // Called from the base constructor, so the subclass's Configure runs before its own
        // constructor body and can rely only on the builder and the base state set above.
        Configure(new TransitionBuilder(_transitions));
    }

    /// <inheritdoc />
    public string MachineId { get; }

    /// <inheritdoc />
    public string Domain { get; }

    /// <inheritdoc />
    public string DisplayName { get; }

    /// <summary>当前状态（泛型强类型）。</summary>
    public TState Current
    {
        get { lock (_gate) return _current; }
    }

    /// <inheritdoc />
    public object CurrentState => Current;

    /// <summary>已配置的转移表。</summary>
    public IReadOnlyDictionary<(TState From, TTrigger Trigger), TState> Transitions => _transitions;

    /// <inheritdoc />
    public event EventHandler<MachineStateChangedArgs>? Changed;

    /// <summary>配置转移表（子类实现，由构造函数调用）。</summary>
    protected abstract void Configure(ITransitionBuilder<TState, TTrigger> transitions);

    /// <summary>守卫：返回 false 时拒绝本次转移。</summary>
    protected virtual bool Guard(TTrigger trigger, TState from, TState to) => true;

    /// <summary>进入退出钩子（可选）。</summary>
    protected virtual void OnExit(TState state) { }
    protected virtual void OnEnter(TState state, TTrigger via) { }

    /// <summary>未匹配 (From,Trigger) 钩子（默认无操作，子类可记录诊断）。</summary>
    protected virtual void OnRejected(TTrigger trigger, TState current) { }

    /// <summary>按触发器执行转移，成功返回 true。</summary>
    public bool Fire(TTrigger trigger)
    {
        TState from, to;
        lock (_gate)
        {
            from = _current;
            // A missing pair calls OnRejected and returns false without throwing. A guard refusal
            // also returns false but does not call OnRejected.
            if (!_transitions.TryGetValue((from, trigger), out to))
            {
                OnRejected(trigger, from);
                return false;
            }
            if (!Guard(trigger, from, to))
            {
                return false;
            }
            // The hooks run inside the lock, so no other Fire call or Current read sees the state
            // between OnExit and OnEnter.
            OnExit(from);
            _current = to;
            OnEnter(to, trigger);
        }
        // Raised outside the lock, so handlers can call Fire or read Current. The trigger is
        // passed as its enum name.
        Changed?.Invoke(this, new MachineStateChangedArgs(MachineId, Domain, from, to, trigger.ToString()));
        return true;
    }

    /// <summary>直接同步当前状态（不触发事件）。</summary>
    public void SyncState(TState state)
    {
        lock (_gate)
        {
            _current = state;
        }
    }

    private sealed class TransitionBuilder(Dictionary<(TState From, TTrigger Trigger), TState> transitions) : ITransitionBuilder<TState, TTrigger>
    {
        public ITransitionBuilder<TState, TTrigger> Allow(TState from, TTrigger trigger, TState to)
        {
            // The last call for a pair wins; returning the builder allows chaining.
            transitions[(from, trigger)] = to;
            return this;
        }
    }
}
