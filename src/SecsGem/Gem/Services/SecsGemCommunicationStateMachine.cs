/*
 * Drives the GEM communication state through Disabled, WaitDelay, WaitCra and Communicating with a
 * Stateless machine. Its inputs are operator Enable/Disable calls, HSMS and communication-state
 * events from the shared session state, a one-shot wait-delay timer, and the outcome of a
 * background S1F13 request. Every trigger passes through Fire under one lock, and each transition
 * is written back to the session state and logged. Entering WaitCra starts an S1F13/S1F14 exchange
 * on the thread pool, and its result is applied only if no other transition happened in the
 * meantime. Entering WaitDelay arms a timer that leads to a retry.
 */
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Gem.Definitions;
using BRAVANIA.SecsGem.Gem.Models;
using BRAVANIA.SecsGem.Gem.Standards;
using BRAVANIA.SecsGem.Hsms;
using BRAVANIA.SecsGem.Secs2;
using Stateless;

namespace BRAVANIA.SecsGem.Gem.Services;

/// <summary>
/// SEMI E30 GEM 通信状态机：HSMS 选中和 Enable 后进入 WAIT CRA，S1F13 成功或 Host 主动
/// 约束下一状态，S1F13 被拒绝或未收到回应进入 WAIT DELAY 后重试。
/// </summary>
public sealed class SecsGemCommunicationStateMachine : IDisposable
{
    /// <summary>
    /// Lazy so the session can be resolved after construction; diagnostics are only sent once it
    /// has been created.
    /// </summary>
    private readonly Lazy<ISecsGemSession> _session;
    private readonly SecsGemSessionState _sessionState;
    /// <summary>
    /// Read afresh for each timer start and each S1F13 attempt, so option changes take effect on
    /// the next retry.
    /// </summary>
    private readonly Func<SecsGemOptions> _loadOptions;
    private readonly TimeProvider _timeProvider;
    private readonly StateMachine<GemCommunicationStateDetail, Trigger> _stateMachine;
    /// <summary>
    /// Serialises every Fire and state read, since triggers arrive from timer callbacks, session
    /// events and background attempts on other threads.
    /// </summary>
    private readonly object _sync = new();
    /// <summary>
    /// Cancelled on Dispose to abort an S1F13 reply wait that is still in flight.
    /// </summary>
    private readonly CancellationTokenSource _disposeCts = new();
    private ITimer? _waitDelayTimer;
    /// <summary>
    /// Incremented on every transition; an attempt keeps the value it started under and drops its
    /// result once the value has moved on.
    /// </summary>
    private long _establishAttemptVersion;
    private bool _disposed;

    public SecsGemCommunicationStateMachine(
        ISecsGemSession session,
        SecsGemSessionState sessionState,
        Func<SecsGemOptions> loadOptions,
        TimeProvider? timeProvider = null)
        : this(new Lazy<ISecsGemSession>(() => session), sessionState, loadOptions, timeProvider)
    {
    }

    public SecsGemCommunicationStateMachine(
        Lazy<ISecsGemSession> session,
        SecsGemSessionState sessionState,
        Func<SecsGemOptions> loadOptions,
        TimeProvider? timeProvider = null)
    {
        _session = session;
        _sessionState = sessionState;
        _loadOptions = loadOptions;
        _timeProvider = timeProvider ?? TimeProvider.System;
        _stateMachine = new StateMachine<GemCommunicationStateDetail, Trigger>(
            GemCommunicationStateDetail.Disabled);
        // Configured before subscribing, so no session event can reach an unconfigured machine.
        ConfigureStateMachine();

        _sessionState.HsmsStateChanged += OnHsmsStateChanged;
        _sessionState.CommunicationStateChanged += OnCommunicationStateChanged;
    }

    public GemCommunicationStateDetail CommunicationStateDetail
    {
        get
        {
            lock (_sync)
            {
                return _stateMachine.State;
            }
        }
    }

    public void Enable() => Fire(Trigger.Enable);

    public void Disable() => Fire(Trigger.Disable);

    public void Dispose()
    {
        lock (_sync)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _sessionState.HsmsStateChanged -= OnHsmsStateChanged;
            _sessionState.CommunicationStateChanged -= OnCommunicationStateChanged;
            // Done under the lock after setting _disposed; because Fire checks that flag, no timer
            // can be created after this point.
            CancelWaitDelayTimer();
        }

        // Cancelled after leaving the lock; an attempt awaiting the token then ends with
        // OperationCanceledException and returns without firing anything.
        _disposeCts.Cancel();
        _disposeCts.Dispose();
    }

    private void ConfigureStateMachine()
    {
        // The two Enable guards are complementary, so Enable goes to WaitCra when HSMS is Selected
        // and to WaitDelay otherwise.
        _stateMachine.Configure(GemCommunicationStateDetail.Disabled)
            .PermitIf(Trigger.Enable, GemCommunicationStateDetail.WaitCra, IsHsmsSelected)
            .PermitIf(Trigger.Enable, GemCommunicationStateDetail.WaitDelay, () => !IsHsmsSelected())
            .Ignore(Trigger.Disable)
            .Ignore(Trigger.HsmsSelected)
            .Ignore(Trigger.CommunicationLost)
            .Ignore(Trigger.WaitDelayElapsed)
            .Ignore(Trigger.HostEstablishedCommunications);

        // Exit cancels the timer and entry restarts it, so reentry on WaitDelayElapsed while HSMS
        // is still not selected arms a fresh delay; an HSMS selection skips the rest of the delay.
        _stateMachine.Configure(GemCommunicationStateDetail.WaitDelay)
            .OnEntry(StartWaitDelayTimer)
            .OnExit(CancelWaitDelayTimer)
            .PermitIf(Trigger.WaitDelayElapsed, GemCommunicationStateDetail.WaitCra, IsHsmsSelected)
            .PermitReentryIf(Trigger.WaitDelayElapsed, () => !IsHsmsSelected())
            .Permit(Trigger.HsmsSelected, GemCommunicationStateDetail.WaitCra)
            .Permit(Trigger.HostEstablishedCommunications, GemCommunicationStateDetail.Communicating)
            .Permit(Trigger.Disable, GemCommunicationStateDetail.Disabled)
            .Ignore(Trigger.Enable)
            .Ignore(Trigger.CommunicationLost);

        // Entry launches the S1F13 attempt, which is the only place the success and failure
        // triggers are fired.
        _stateMachine.Configure(GemCommunicationStateDetail.WaitCra)
            .OnEntry(StartEstablishCommunicationsAttempt)
            .Permit(Trigger.EstablishCommunicationsSucceeded, GemCommunicationStateDetail.Communicating)
            .Permit(Trigger.EstablishCommunicationsFailed, GemCommunicationStateDetail.WaitDelay)
            .Permit(Trigger.HostEstablishedCommunications, GemCommunicationStateDetail.Communicating)
            // HSMS 层 T8/选择重置将 Hsms.State 退回 Connected 时，HsmsStateChanged handler 触发
            // CommunicationLost。
            .Permit(Trigger.CommunicationLost, GemCommunicationStateDetail.WaitDelay)
            .Permit(Trigger.Disable, GemCommunicationStateDetail.Disabled)
            .Ignore(Trigger.Enable)
            .Ignore(Trigger.HsmsSelected)
            .Ignore(Trigger.WaitDelayElapsed);

        _stateMachine.Configure(GemCommunicationStateDetail.Communicating)
            .OnEntry(OnEnterCommunicating)
            .Permit(Trigger.CommunicationLost, GemCommunicationStateDetail.WaitDelay)
            .Permit(Trigger.Disable, GemCommunicationStateDetail.Disabled)
            .Ignore(Trigger.Enable)
            .Ignore(Trigger.HsmsSelected)
            .Ignore(Trigger.WaitDelayElapsed)
            .Ignore(Trigger.EstablishCommunicationsSucceeded)
            .Ignore(Trigger.EstablishCommunicationsFailed)
            .Ignore(Trigger.HostEstablishedCommunications);

        // Runs for every transition, including reentry, so each transition also invalidates any
        // pending attempt.
        _stateMachine.OnTransitioned(transition =>
        {
            _establishAttemptVersion++;
            _sessionState.SetCommunicationStateDetail(transition.Destination);
            RaiseDiagnostic(
                SecsGemDiagnosticLevel.Info,
                "GEM 通信状态机迁移",
                $"{transition.Source} -> {transition.Destination} ({transition.Trigger})");
        });
        // Replaces the default behaviour of throwing for a trigger with no permit or ignore, so
        // such triggers are logged as warnings instead.
        _stateMachine.OnUnhandledTrigger((state, trigger) =>
            RaiseDiagnostic(
                SecsGemDiagnosticLevel.Warning,
                "GEM 通信状态机忽略触发",
                $"State={state}, Trigger={trigger}"));
    }

    private bool IsHsmsSelected() => _sessionState.HsmsState == HsmsConnectionState.Selected;

    private void StartWaitDelayTimer()
    {
        CancelWaitDelayTimer();
        // Example: a zero or negative EstablishCommunicationsTimeout gives a 10 second delay.
        var timeout = _loadOptions().EstablishCommunicationsTimeout;
        if (timeout <= TimeSpan.Zero)
        {
            timeout = TimeSpan.FromSeconds(10);
        }

        // One-shot because the period is infinite; the callback goes through Fire, so it takes the
        // lock and does nothing after Dispose.
        _waitDelayTimer = _timeProvider.CreateTimer(
            _ => Fire(Trigger.WaitDelayElapsed),
            null,
            timeout,
            Timeout.InfiniteTimeSpan);
    }

    private void CancelWaitDelayTimer()
    {
        _waitDelayTimer?.Dispose();
        _waitDelayTimer = null;
    }

    private void StartEstablishCommunicationsAttempt()
    {
        var attemptVersion = _establishAttemptVersion;
        // Called from the entry action while Fire holds the lock, so the send runs on the thread
        // pool instead of holding the lock across the network wait.
        _ = Task.Run(() => RunEstablishCommunicationsAttemptAsync(attemptVersion));
    }

    private async Task RunEstablishCommunicationsAttemptAsync(long attemptVersion)
    {
        var succeeded = false;
        try
        {
            var options = _loadOptions();
            var session = _session.Value;
            // S1F13 with the W-bit set and body L[MDLN, SOFTREV], taken from the current options.
            var request = SecsMessage.Create(
                session.DeviceId,
                1,
                13,
                true,
                session.NextSystemBytes(),
                SecsItem.List(SecsItem.Ascii(options.Mdln), SecsItem.Ascii(options.SoftRev)));
            RaiseDiagnostic(
                SecsGemDiagnosticLevel.Info,
                "发送 S1F13 建立通信请求（设备主动 ECR）",
                $"MDLN={options.Mdln}, SOFTREV={options.SoftRev}");

            var reply = await session.SendAndWaitReplyAsync(
                    request,
                    session.ReplyTimeout,
                    _disposeCts.Token)
                .ConfigureAwait(false);

            // A null COMMACK, meaning no parsable S1F14, counts as a refusal, as does any code
            // other than accepted.
            var commack = ReadCommack(reply);
            succeeded = commack == GemStandard.Commack.Accepted;
            RaiseDiagnostic(
                succeeded ? SecsGemDiagnosticLevel.Info : SecsGemDiagnosticLevel.Warning,
                succeeded ? "收到 S1F14 COMMACK=0，建立通信成功" : "S1F14 未接受建立通信请求",
                $"COMMACK={(commack?.ToString() ?? "无法解析")}");
        }
        catch (OperationCanceledException) when (_disposeCts.IsCancellationRequested)
        {
            return;
        }
        catch (Exception ex)
        {
            // Any other failure, such as a reply timeout or a send error, is treated as a refusal
            // and leads to WaitDelay.
            RaiseDiagnostic(SecsGemDiagnosticLevel.Warning, "S1F13 建立通信尝试失败", ex.Message);
        }

        lock (_sync)
        {
            // Drops the result after Dispose, or if any transition happened since the attempt
            // began (for example a disable, or the host establishing communications first), so a
            // stale reply cannot move the state.
            if (_disposed || attemptVersion != _establishAttemptVersion ||
                _stateMachine.State != GemCommunicationStateDetail.WaitCra)
            {
                return;
            }

            _stateMachine.Fire(succeeded
                ? Trigger.EstablishCommunicationsSucceeded
                : Trigger.EstablishCommunicationsFailed);
        }
    }

    /// <summary>
    /// Only entering Communicating sets the coarse communication state here; leaving it updates
    /// just the detail, through the transition hook.
    /// </summary>
    private void OnEnterCommunicating() =>
        _sessionState.SetCommunicationState(GemCommunicationState.Communicating);

    private static byte? ReadCommack(SecsMessage reply)
    {
        // Example: an S1F14 body L[<B 0>] yields 0 and a bare <B 1> body yields 1; an empty list,
        // a nested list as first item, an empty data item, or any function other than 14 yields
        // null.
        if (reply.Function != 14 || reply.Body is null)
        {
            return null;
        }

        var item = reply.Body.IsList
            ? reply.Body.Items.Count > 0 ? reply.Body.Items[0] : null
            : reply.Body;
        if (item is null || item.IsList || item.Data.Length == 0)
        {
            return null;
        }

        return item.Data.Span[0];
    }

    /// <summary>
    /// Any HSMS state other than Selected counts as losing communication; Disabled and WaitDelay
    /// ignore that trigger.
    /// </summary>
    private void OnHsmsStateChanged(HsmsConnectionState state) =>
        Fire(state == HsmsConnectionState.Selected ? Trigger.HsmsSelected : Trigger.CommunicationLost);

    /// <summary>
    /// Communicating reported by the session moves WaitDelay or WaitCra straight to Communicating;
    /// any other value counts as CommunicationLost.
    /// </summary>
    private void OnCommunicationStateChanged(GemCommunicationState state) =>
        Fire(state == GemCommunicationState.Communicating
            ? Trigger.HostEstablishedCommunications
            : Trigger.CommunicationLost);

    private void Fire(Trigger trigger)
    {
        lock (_sync)
        {
            if (_disposed)
            {
                return;
            }

            _stateMachine.Fire(trigger);
        }
    }

    private void RaiseDiagnostic(
        SecsGemDiagnosticLevel level,
        string message,
        string detail = "")
    {
        // Skips diagnostics until the lazy session exists, so logging never forces its creation.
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
        Enable,
        Disable,
        HsmsSelected,
        WaitDelayElapsed,
        EstablishCommunicationsSucceeded,
        EstablishCommunicationsFailed,
        HostEstablishedCommunications,
        CommunicationLost
    }
}
