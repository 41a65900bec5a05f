/*
 * Tracks the GEM control state (equipment offline, attempting online, host offline, online local
 * or remote) with a Stateless machine whose state lives in the _state field, and publishes every
 * change to the shared session state. Operator requests and host S1F15/S1F17 acknowledgements each
 * take one lock, decide from the current state and fire a trigger. Going online from an offline
 * state first checks the host with an S1F1/S1F2 exchange made outside the lock. Two fields
 * remember which online substate a dynamic transition should land in. ResetTo and online substate
 * switches write _state directly, bypassing the machine, so they publish the state themselves.
 */
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Gem.Models;
using BRAVANIA.SecsGem.Gem.Standards;
using BRAVANIA.SecsGem.Hsms;
using BRAVANIA.SecsGem.Secs2;
using Stateless;

namespace BRAVANIA.SecsGem.Gem.Services;

/// <summary>
/// SEMI E30 Control 状态机：
/// EQUIPMENT OFFLINE → ATTEMPT ONLINE（S1F1/S1F2 验证）→ ONLINE(LOCAL/REMOTE) / EQUIPMENT OFFLINE；
/// ONLINE 下收到 Host S1F15 → HOST OFFLINE（S1F16 应答）→ S1F17 恢复 ONLINE/EQUIPMENT OFFLINE。
/// </summary>
public sealed class SecsGemControlStateMachine
{
    private readonly Lazy<ISecsGemSession> _session;
    private readonly SecsGemSessionState _sessionState;
    private readonly StateMachine<GemControlStateDetail, Trigger> _stateMachine;
    private readonly object _sync = new();
    /// <summary>
    /// Backing store that the machine reads and writes through its accessor; direct writes skip the
    /// transition callbacks.
    /// </summary>
    private GemControlStateDetail _state;
    /// <summary>
    /// Destination of AttemptOnlineSucceeded, set just before OperatorRequestOnline fires.
    /// </summary>
    private GemControlStateDetail _requestedOnlineState = GemControlStateDetail.OnlineRemote;
    /// <summary>
    /// Captured when the host takes the equipment offline and restored on S1F17; e.g. OnlineLocal →
    /// S1F15 → HostOffline → S1F17 → OnlineLocal.
    /// </summary>
    private GemControlStateDetail _onlineStateBeforeHostOffline = GemControlStateDetail.OnlineRemote;

    public SecsGemControlStateMachine(ISecsGemSession session, SecsGemSessionState sessionState)
        : this(new Lazy<ISecsGemSession>(() => session), sessionState)
    {
    }

    public SecsGemControlStateMachine(Lazy<ISecsGemSession> session, SecsGemSessionState sessionState)
    {
        _session = session;
        _sessionState = sessionState;
        _stateMachine = new StateMachine<GemControlStateDetail, Trigger>(
            () => _state,
            state => _state = state);
        ConfigureStateMachine();
        // No transition occurs during construction, so the starting value is published here.
        PublishState();
    }

    public GemControlStateDetail ControlStateDetail
    {
        get
        {
            lock (_sync)
            {
                return _state;
            }
        }
    }

    public GemControlMode ControlMode
    {
        get
        {
            lock (_sync)
            {
                return ToControlMode(_state);
            }
        }
    }

    /// <summary>恢复快照时采用核心会话的持久化结果；不复制控制操作或重放旧命令。</summary>
    public void ResetTo(GemControlMode mode, string reason)
    {
        lock (_sync)
        {
            // Any mode other than the two online ones resets to EquipmentOffline.
            var target = mode switch
            {
                GemControlMode.OnlineLocal => GemControlStateDetail.OnlineLocal,
                GemControlMode.OnlineRemote => GemControlStateDetail.OnlineRemote,
                _ => GemControlStateDetail.EquipmentOffline
            };

            // Republishes even when unchanged, so the session state matches this machine after a
            // restore.
            if (_state == target)
            {
                PublishState();
                return;
            }

            var previous = _state;
            // Set directly: no trigger fires, no S1F1 is sent, and the remembered online substates
            // stay as they were.
            _state = target;
            PublishState();
            RaiseDiagnostic(
                SecsGemDiagnosticLevel.Info,
                "GEM 控制状态机复位",
                $"{previous} -> {target}; {reason}");
        }
    }

    /// <summary>操作员请求上线：先通过 S1F1/S1F2 验证 Host，再迁移到对应 ONLINE 子态。</summary>
    public async Task<bool> RequestOnlineByOperatorAsync(
        GemControlMode targetMode,
        CancellationToken cancellationToken = default)
    {
        var targetState = targetMode switch
        {
            GemControlMode.OnlineLocal => GemControlStateDetail.OnlineLocal,
            GemControlMode.OnlineRemote => GemControlStateDetail.OnlineRemote,
            _ => throw new ArgumentException(
                "操作员上线请求的目标模式必须是 OnlineLocal 或 OnlineRemote。",
                nameof(targetMode))
        };
        lock (_sync)
        {
            if (_state == targetState)
            {
                return true;
            }

            // Switching between LOCAL and REMOTE needs no host check and bypasses the machine
            // entirely.
            if (_state is GemControlStateDetail.OnlineLocal or GemControlStateDetail.OnlineRemote)
            {
                var from = _state;
                _state = targetState;
                PublishState();
                RaiseDiagnostic(SecsGemDiagnosticLevel.Info, "GEM 在线子态切换", $"{from} -> {targetState}");
                return true;
            }

            // Another request is already checking the host, so this one fails instead of starting
            // a second S1F1.
            if (_state == GemControlStateDetail.AttemptOnline)
            {
                return false;
            }

            // Reached from EquipmentOffline or HostOffline; the requested substate must be stored
            // before the fire, because the dynamic permit reads it later.
            _requestedOnlineState = targetState;
            _stateMachine.Fire(Trigger.OperatorRequestOnline);
        }

        // Awaited outside the lock so host acknowledgements and offline requests can still be
        // handled during the round trip.
        var hostReachable = await VerifyHostReachableAsync(cancellationToken).ConfigureAwait(false);
        lock (_sync)
        {
            // If something else moved the state meanwhile (e.g. an operator offline request to
            // EquipmentOffline), nothing is fired and the result is only whether the state already
            // equals the target.
            if (_state != GemControlStateDetail.AttemptOnline)
            {
                return _state == targetState;
            }

            _stateMachine.Fire(hostReachable
                ? Trigger.AttemptOnlineSucceeded
                : Trigger.AttemptOnlineFailed);
            return hostReachable;
        }
    }

    /// <summary>操作员请求离线。</summary>
    public void RequestOfflineByOperator(string reason)
    {
        lock (_sync)
        {
            // Returning early avoids logging an offline request when the equipment is already
            // offline.
            if (_state == GemControlStateDetail.EquipmentOffline)
            {
                return;
            }

            // From AttemptOnline this also makes a pending host check return false without firing.
            _stateMachine.Fire(Trigger.OperatorRequestOffline);
            RaiseDiagnostic(SecsGemDiagnosticLevel.Info, "操作员请求离线", reason);
        }
    }

    /// <summary>Host 发送 S1F15 请求离线；仅 ONLINE 时接受（返回 S1F16 OFLACK=0）。</summary>
    public byte AcknowledgeHostRequestOffline()
    {
        lock (_sync)
        {
            // AttemptOnline, HostOffline and EquipmentOffline all answer already-offline without
            // changing state.
            if (_state is GemControlStateDetail.OnlineLocal or GemControlStateDetail.OnlineRemote)
            {
                _onlineStateBeforeHostOffline = _state;
                _stateMachine.Fire(Trigger.HostRequestOffline);
                return GemStandard.OfflineAck.Accepted;
            }

            return GemStandard.OfflineAck.AlreadyOffline; // OFLACK=2：设备已离线
        }
    }

    /// <summary>Host 发送 S1F17 请求上线（返回 S1F18 ONLACK：0=接受 1=拒绝 2=已在线）。</summary>
    public byte AcknowledgeHostRequestOnline()
    {
        lock (_sync)
        {
            if (_state is GemControlStateDetail.OnlineLocal or GemControlStateDetail.OnlineRemote)
            {
                return GemStandard.OnlineAck.AlreadyOnline;
            }

            if (_state == GemControlStateDetail.HostOffline)
            {
                _stateMachine.Fire(Trigger.HostRequestOnline);
                return GemStandard.OnlineAck.Accepted;
            }

            // EquipmentOffline and AttemptOnline deny the host; only an operator request or
            // ResetTo leaves them.
            return GemStandard.OnlineAck.Denied;
        }
    }

    private void ConfigureStateMachine()
    {
        // Any trigger a state neither permits nor ignores goes to the unhandled handler and is
        // logged instead of thrown.
        _stateMachine.Configure(GemControlStateDetail.EquipmentOffline)
            .Permit(Trigger.OperatorRequestOnline, GemControlStateDetail.AttemptOnline)
            .Ignore(Trigger.OperatorRequestOffline)
            .Ignore(Trigger.AttemptOnlineFailed);

        _stateMachine.Configure(GemControlStateDetail.AttemptOnline)
            .PermitDynamic(
                Trigger.AttemptOnlineSucceeded,
                () => _requestedOnlineState)
            .Permit(Trigger.AttemptOnlineFailed, GemControlStateDetail.EquipmentOffline)
            .Permit(Trigger.OperatorRequestOffline, GemControlStateDetail.EquipmentOffline);

        // From HostOffline the operator can also go online, again through AttemptOnline and S1F1,
        // ending in the newly requested substate.
        _stateMachine.Configure(GemControlStateDetail.HostOffline)
            .PermitDynamic(
                Trigger.HostRequestOnline,
                () => _onlineStateBeforeHostOffline)
            .Permit(Trigger.OperatorRequestOnline, GemControlStateDetail.AttemptOnline)
            .Permit(Trigger.OperatorRequestOffline, GemControlStateDetail.EquipmentOffline);

        _stateMachine.Configure(GemControlStateDetail.OnlineLocal)
            .Permit(Trigger.HostRequestOffline, GemControlStateDetail.HostOffline)
            .Permit(Trigger.OperatorRequestOffline, GemControlStateDetail.EquipmentOffline);

        _stateMachine.Configure(GemControlStateDetail.OnlineRemote)
            .Permit(Trigger.HostRequestOffline, GemControlStateDetail.HostOffline)
            .Permit(Trigger.OperatorRequestOffline, GemControlStateDetail.EquipmentOffline);

        _stateMachine.OnTransitioned(transition =>
        {
            PublishState();
            RaiseDiagnostic(
                SecsGemDiagnosticLevel.Info,
                "GEM 控制状态机迁移",
                $"{transition.Source} -> {transition.Destination} ({transition.Trigger})");
        });
        _stateMachine.OnUnhandledTrigger((state, trigger) =>
            RaiseDiagnostic(
                SecsGemDiagnosticLevel.Warning,
                "GEM 控制状态机忽略触发",
                $"State={state}, Trigger={trigger}"));
    }

    /// <summary>ATTEMPT ON-LINE：构造 S1F1 业务消息，验证 Host 是否可达。</summary>
    private async Task<bool> VerifyHostReachableAsync(CancellationToken cancellationToken)
    {
        try
        {
            var session = _session.Value;
            var request = SecsMessage.Create(
                session.DeviceId, 1, 1, true, session.NextSystemBytes(), null);
            RaiseDiagnostic(SecsGemDiagnosticLevel.Info, "ATTEMPT ON-LINE：发送 S1F1 验证 Host 可达", "");
            var reply = await session.SendAndWaitReplyAsync(
                request, session.ReplyTimeout, cancellationToken).ConfigureAwait(false);
            // Any reply other than S1F2 counts as unreachable, and no diagnostic is raised for it.
            return reply.Stream == 1 && reply.Function == 2;
        }
        // A cancelled request counts as failed too, so the state leaves AttemptOnline.
        catch (Exception ex)
        {
            RaiseDiagnostic(SecsGemDiagnosticLevel.Warning, "ATTEMPT ON-LINE 验证失败，回退 EQUIPMENT OFF-LINE", ex.Message);
            return false;
        }
    }

    private void PublishState() => _sessionState.SetControlStateDetail(_state);

    /// <summary>
    /// AttemptOnline and HostOffline both report Offline, the same as EquipmentOffline.
    /// </summary>
    private static GemControlMode ToControlMode(GemControlStateDetail detail) => detail switch
    {
        GemControlStateDetail.OnlineLocal => GemControlMode.OnlineLocal,
        GemControlStateDetail.OnlineRemote => GemControlMode.OnlineRemote,
        _ => GemControlMode.Offline
    };

    private void RaiseDiagnostic(
        SecsGemDiagnosticLevel level,
        string message,
        string detail = "")
    {
        // Diagnostics are dropped until the lazy session exists, so they never force its creation.
        if (_session.IsValueCreated)
        {
            _session.Value.RaiseDiagnostic(
                level,
                SecsGemDiagnosticDirection.Info,
                message,
                detail);
        }
    }

    private enum Trigger
    {
        OperatorRequestOnline,
        AttemptOnlineSucceeded,
        AttemptOnlineFailed,
        OperatorRequestOffline,
        HostRequestOffline,
        HostRequestOnline
    }
}
