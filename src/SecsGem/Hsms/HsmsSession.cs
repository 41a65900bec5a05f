using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Gem.Definitions;
using BRAVANIA.SecsGem.Gem.Models;
using BRAVANIA.SecsGem.Gem.Services;
using BRAVANIA.SecsGem.Secs2;

namespace BRAVANIA.SecsGem.Hsms;

/// <summary>
/// HSMS-SS session over TCP. Passive (IsActive false) listens on Host:Port and serves one host at
/// a time; active connects to Host:Port and reconnects every T5 when AutoReconnect is set. After
/// the TCP connection the active side sends select.req (T6), the passive side waits T7 for one.
/// Frames go through HsmsFrameCodec with T8 between the chunks of one frame. Replies are paired
/// with their request by system bytes (T3); other data messages go to the message handler and its
/// reply is sent back. Every link state change is pushed to the session state.
/// </summary>
public sealed class HsmsSession : ISecsGemSession
{
    /// <summary>
    /// Session id of the control messages this side starts; replies echo the request's id.
    /// </summary>
    private const ushort ControlSessionId = 0xFFFF;

    /// <summary>
    /// Reject.req reason code: a data message arrived while the link was not selected.
    /// </summary>
    private const byte RejectEntityNotSelected = 4;

    private readonly SecsGemConnectionOptions _options;
    private readonly SecsGemSessionState _sessionState;
    private readonly ISecsGemMessageHandler? _messageHandler;
    private readonly Action<GemControlMode, string>? _setControlMode;
    private readonly ConcurrentDictionary<uint, TaskCompletionSource<HsmsFrame?>> _pendingReplies = new();
    private readonly SemaphoreSlim _writeLock = new(1, 1);
    private readonly object _sync = new();
    private CancellationTokenSource? _runCts;
    private Task _runTask = Task.CompletedTask;
    private TcpListener? _listener;
    private NetworkStream? _stream;
    private CancellationTokenSource? _connectionCts;
    private string _localEndpoint = string.Empty;
    private string _remoteEndpoint = string.Empty;
    private int _systemBytes;

    /// <param name="options">Connection settings: mode, address, timers and frame limit.</param>
    /// <param name="sessionState">Receives every link state change.</param>
    /// <param name="messageHandler">Answers the host's data messages; none means they are dropped.</param>
    /// <param name="setControlMode">Control state machine reset used by SetControlMode; without it
    /// the mode goes straight to the session state.</param>
    public HsmsSession(
        SecsGemConnectionOptions options,
        SecsGemSessionState sessionState,
        ISecsGemMessageHandler? messageHandler = null,
        Action<GemControlMode, string>? setControlMode = null)
    {
        _options = options;
        _sessionState = sessionState;
        _messageHandler = messageHandler;
        _setControlMode = setControlMode;
    }

    public event Action<SecsGemDiagnosticEvent>? DiagnosticReceived;

    public bool IsConnected => State is HsmsConnectionState.Connected or HsmsConnectionState.Selected;

    public HsmsConnectionState State => _sessionState.HsmsState;

    public GemControlMode ControlMode => _sessionState.ControlMode;

    public bool IsActive => _options.IsActive;

    public string Host => _options.Host;

    public int Port => _options.Port;

    public ushort DeviceId => _options.DeviceId;

    public TimeSpan ReplyTimeout => _options.T3;

    public string LocalEndpoint
    {
        get { lock (_sync) return _localEndpoint; }
    }

    public string LocalAddressHint => $"{Host}:{Port}";

    public string RemoteEndpoint
    {
        get { lock (_sync) return _remoteEndpoint; }
    }

    public uint NextSystemBytes() => unchecked((uint)Interlocked.Increment(ref _systemBytes));

    public void RaiseDiagnostic(SecsGemDiagnosticLevel level, SecsGemDiagnosticDirection direction, string message, string detail = "")
        => DiagnosticReceived?.Invoke(new SecsGemDiagnosticEvent(DateTime.Now, level, direction, message, detail));

    public void SetControlMode(GemControlMode mode)
    {
        if (_setControlMode is null)
        {
            _sessionState.SetControlStateDetail(mode.ToStateDetail());
            return;
        }

        _setControlMode(mode, "HSMS 会话设置控制模式");
    }

    /// <summary>
    /// Starts the session and returns at once: passive binds its listener here, active connects in
    /// the background. A second call while running does nothing.
    /// </summary>
    public Task ConnectAsync(CancellationToken ct = default)
    {
        lock (_sync)
        {
            if (_runCts is not null)
            {
                return Task.CompletedTask;
            }

            var runCts = new CancellationTokenSource();
            if (!IsActive)
            {
                _listener = new TcpListener(IPAddress.TryParse(Host, out var address) ? address : IPAddress.Any, Port);
                _listener.Start();
                _localEndpoint = _listener.LocalEndpoint.ToString() ?? string.Empty;
            }

            _runCts = runCts;
            _runTask = Task.Run(() => IsActive ? RunActiveAsync(runCts.Token) : RunPassiveAsync(runCts.Token));
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Sends separate.req when selected, closes the link and stops listening or reconnecting.
    /// </summary>
    public async Task DisconnectAsync(CancellationToken ct = default)
    {
        CancellationTokenSource? runCts;
        Task runTask;
        lock (_sync)
        {
            runCts = _runCts;
            runTask = _runTask;
            _runCts = null;
        }

        if (runCts is null)
        {
            return;
        }

        if (State == HsmsConnectionState.Selected)
        {
            try
            {
                await WriteFrameAsync(HsmsFrame.Control(ControlSessionId, HsmsMessageType.SeparateReq, NextSystemBytes()), ct).ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is IOException or ObjectDisposedException or InvalidOperationException)
            {
                // The link is going away either way.
            }
        }

        runCts.Cancel();
        _listener?.Stop();
        CloseConnection();
        await runTask.ConfigureAwait(false);
        runCts.Dispose();
        _sessionState.SetHsmsState(HsmsConnectionState.NotConnected);
    }

    public Task SendAsync(SecsMessage message, CancellationToken ct = default)
    {
        if (State != HsmsConnectionState.Selected)
        {
            throw new InvalidOperationException("HSMS 尚未 Selected，不能发送数据消息。");
        }

        return WriteFrameAsync(HsmsFrame.FromMessage(message), ct);
    }

    /// <summary>
    /// Waits for the reply with the same system bytes; null after the timeout (T3) or when the link
    /// drops first.
    /// </summary>
    public async Task<SecsMessage?> SendAndWaitReplyAsync(SecsMessage message, TimeSpan timeout, CancellationToken ct = default)
    {
        var waiter = new TaskCompletionSource<HsmsFrame?>(TaskCreationOptions.RunContinuationsAsynchronously);
        _pendingReplies[message.SystemBytes] = waiter;
        try
        {
            await SendAsync(message, ct).ConfigureAwait(false);
            HsmsFrame? reply = await waiter.Task.WaitAsync(timeout, ct).ConfigureAwait(false);
            return reply is null
                ? null
                : new SecsMessage(reply.Header.DeviceId, reply.Header.Stream, reply.Header.Function, reply.Header.WaitBit, reply.Header.SystemBytes, reply.Body);
        }
        catch (TimeoutException)
        {
            RaiseDiagnostic(SecsGemDiagnosticLevel.Warning, SecsGemDiagnosticDirection.Internal, $"S{message.Stream}F{message.Function} 等待回复超时 (T3)", $"SystemBytes={message.SystemBytes}");
            return null;
        }
        finally
        {
            _pendingReplies.TryRemove(new KeyValuePair<uint, TaskCompletionSource<HsmsFrame?>>(message.SystemBytes, waiter));
        }
    }

    public async Task SendLinktestAsync(CancellationToken ct = default)
    {
        if (await ControlTransactionAsync(HsmsMessageType.LinktestReq, ct).ConfigureAwait(false) is null)
        {
            throw new TimeoutException("HSMS linktest 未在 T6 内回复。");
        }
    }

    public async ValueTask DisposeAsync()
    {
        await DisconnectAsync().ConfigureAwait(false);
        _writeLock.Dispose();
    }

    private async Task RunActiveAsync(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            _sessionState.SetHsmsState(HsmsConnectionState.Connecting);
            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            try
            {
                using (var connectCts = CancellationTokenSource.CreateLinkedTokenSource(token))
                {
                    connectCts.CancelAfter(_options.ConnectTimeout);
                    await socket.ConnectAsync(Host, Port, connectCts.Token).ConfigureAwait(false);
                }

                await RunConnectionAsync(socket, token).ConfigureAwait(false);
            }
            catch (Exception exception) when (!token.IsCancellationRequested)
            {
                socket.Dispose();
                _sessionState.SetHsmsState(HsmsConnectionState.NotConnected);
                RaiseDiagnostic(SecsGemDiagnosticLevel.Warning, SecsGemDiagnosticDirection.Internal, $"HSMS 连接 {Host}:{Port} 失败", exception.Message);
            }
            catch (Exception)
            {
                socket.Dispose();
            }

            if (!_options.AutoReconnect)
            {
                break;
            }

            // T5: the least time between two connection attempts.
            try
            {
                await Task.Delay(_options.T5, token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    private async Task RunPassiveAsync(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            Socket socket;
            try
            {
                socket = await _listener!.AcceptSocketAsync(token).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                if (!token.IsCancellationRequested)
                {
                    RaiseDiagnostic(SecsGemDiagnosticLevel.Warning, SecsGemDiagnosticDirection.Internal, $"HSMS 监听 {Host}:{Port} 停止", exception.Message);
                }

                return;
            }

            await RunConnectionAsync(socket, token).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Serves one TCP connection until it closes: the receive loop, the select (active) or the T7
    /// wait for one (passive), and the periodic linktest.
    /// </summary>
    private async Task RunConnectionAsync(Socket socket, CancellationToken runToken)
    {
        var connectionCts = CancellationTokenSource.CreateLinkedTokenSource(runToken);
        var stream = new NetworkStream(socket, ownsSocket: true);
        lock (_sync)
        {
            _stream = stream;
            _connectionCts = connectionCts;
            _localEndpoint = socket.LocalEndPoint?.ToString() ?? string.Empty;
            _remoteEndpoint = socket.RemoteEndPoint?.ToString() ?? string.Empty;
        }

        _sessionState.SetHsmsState(HsmsConnectionState.Connected);
        RaiseDiagnostic(SecsGemDiagnosticLevel.Info, SecsGemDiagnosticDirection.Internal, "HSMS TCP 已连接", RemoteEndpoint);
        CancellationToken token = connectionCts.Token;
        Task receive = ReceiveLoopAsync(stream, token);
        Task selection = IsActive ? SelectAsync(token) : CloseUnlessSelectedAsync(token);
        Task linktest = LinktestLoopAsync(token);
        await receive.ConfigureAwait(false);

        lock (_sync)
        {
            _stream = null;
            _connectionCts = null;
            _remoteEndpoint = string.Empty;
        }

        connectionCts.Cancel();
        await stream.DisposeAsync().ConfigureAwait(false);
        foreach (uint systemBytes in _pendingReplies.Keys)
        {
            if (_pendingReplies.TryRemove(systemBytes, out var waiter))
            {
                waiter.TrySetResult(null);
            }
        }

        await Task.WhenAll(selection, linktest).ConfigureAwait(false);
        connectionCts.Dispose();
        _sessionState.SetHsmsState(HsmsConnectionState.NotConnected);
        RaiseDiagnostic(SecsGemDiagnosticLevel.Info, SecsGemDiagnosticDirection.Internal, "HSMS 连接已断开");
    }

    private async Task ReceiveLoopAsync(NetworkStream stream, CancellationToken token)
    {
        try
        {
            var prefix = new byte[4];
            while (await ReadExactAsync(stream, prefix, waitForFirstByte: true, token).ConfigureAwait(false))
            {
                int length = BinaryPrimitives.ReadInt32BigEndian(prefix);
                if (length < SecsHeader.Length || length > _options.MaxFrameLength)
                {
                    throw new InvalidDataException($"HSMS 帧长度 {length} 无效。");
                }

                var frame = new byte[4 + length];
                prefix.CopyTo(frame, 0);
                await ReadExactAsync(stream, frame.AsMemory(4), waitForFirstByte: false, token).ConfigureAwait(false);
                if (!await OnFrameAsync(HsmsFrameCodec.Decode(frame, _options.MaxFrameLength), token).ConfigureAwait(false))
                {
                    return;
                }
            }
        }
        catch (Exception exception)
        {
            if (!token.IsCancellationRequested)
            {
                RaiseDiagnostic(SecsGemDiagnosticLevel.Warning, SecsGemDiagnosticDirection.Inbound, "HSMS 接收中断", exception.Message);
            }
        }
    }

    /// <summary>
    /// Fills the buffer. The first byte of a frame may take as long as the link is idle; every
    /// later chunk must come within T8. False when the peer closed between frames.
    /// </summary>
    private async Task<bool> ReadExactAsync(NetworkStream stream, Memory<byte> buffer, bool waitForFirstByte, CancellationToken token)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int count;
            if (read == 0 && waitForFirstByte)
            {
                count = await stream.ReadAsync(buffer, token).ConfigureAwait(false);
            }
            else
            {
                using var t8Cts = CancellationTokenSource.CreateLinkedTokenSource(token);
                t8Cts.CancelAfter(_options.T8);
                try
                {
                    count = await stream.ReadAsync(buffer[read..], t8Cts.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (!token.IsCancellationRequested)
                {
                    throw new TimeoutException("HSMS 帧字节间隔超过 T8。");
                }
            }

            if (count == 0)
            {
                return read == 0 && waitForFirstByte ? false : throw new EndOfStreamException("HSMS 帧未收完连接已关闭。");
            }

            read += count;
        }

        return true;
    }

    /// <summary>
    /// Returns false when the connection is to end (separate.req).
    /// </summary>
    private async Task<bool> OnFrameAsync(HsmsFrame frame, CancellationToken token)
    {
        SecsHeader header = frame.Header;
        switch (header.SType)
        {
            case HsmsMessageType.DataMessage:
                await OnDataMessageAsync(frame, token).ConfigureAwait(false);
                return true;
            case HsmsMessageType.SelectReq:
                // Status 0 selects; 1 answers a select on a link that is already selected.
                bool alreadySelected = State == HsmsConnectionState.Selected;
                await WriteFrameAsync(new HsmsFrame(header with { SType = HsmsMessageType.SelectRsp, Function = (byte)(alreadySelected ? 1 : 0) }, null), token).ConfigureAwait(false);
                _sessionState.SetHsmsState(HsmsConnectionState.Selected);
                return true;
            case HsmsMessageType.DeselectReq:
                await WriteFrameAsync(new HsmsFrame(header with { SType = HsmsMessageType.DeselectRsp, Function = 0 }, null), token).ConfigureAwait(false);
                _sessionState.SetHsmsState(HsmsConnectionState.Connected);
                return true;
            case HsmsMessageType.LinktestReq:
                await WriteFrameAsync(new HsmsFrame(header with { SType = HsmsMessageType.LinktestRsp }, null), token).ConfigureAwait(false);
                return true;
            case HsmsMessageType.SeparateReq:
                RaiseDiagnostic(SecsGemDiagnosticLevel.Info, SecsGemDiagnosticDirection.Inbound, "收到 HSMS Separate，关闭连接");
                return false;
            default:
                // select.rsp, deselect.rsp, linktest.rsp and reject.req answer a control
                // transaction of ours; the link state follows a select or deselect answer here, in
                // frame order, before the next frame is read.
                if (_pendingReplies.TryRemove(header.SystemBytes, out var waiter))
                {
                    if (header.SType == HsmsMessageType.SelectRsp && header.Function == 0)
                    {
                        _sessionState.SetHsmsState(HsmsConnectionState.Selected);
                    }
                    else if (header.SType == HsmsMessageType.DeselectRsp && header.Function == 0)
                    {
                        _sessionState.SetHsmsState(HsmsConnectionState.Connected);
                    }

                    waiter.TrySetResult(frame);
                }

                return true;
        }
    }

    private async Task OnDataMessageAsync(HsmsFrame frame, CancellationToken token)
    {
        SecsHeader header = frame.Header;
        if (State != HsmsConnectionState.Selected)
        {
            await WriteFrameAsync(new HsmsFrame(new SecsHeader(header.DeviceId, 0, RejectEntityNotSelected, false, 0, HsmsMessageType.RejectReq, header.SystemBytes), null), token).ConfigureAwait(false);
            return;
        }

        RaiseDiagnostic(SecsGemDiagnosticLevel.Info, SecsGemDiagnosticDirection.Inbound, $"收到 S{header.Stream}F{header.Function}", SecsMessageFormatter.FormatMessage("RECV", header, frame.Body));
        // Secondary messages (even function) and stream 9 errors answer a request of ours.
        if ((header.Function % 2 == 0 || header.Stream == 9) && _pendingReplies.TryRemove(header.SystemBytes, out var waiter))
        {
            waiter.TrySetResult(frame);
            return;
        }

        if (_messageHandler is null)
        {
            return;
        }

        try
        {
            HsmsFrame? reply = await _messageHandler.HandleAsync(frame, token).ConfigureAwait(false);
            if (reply is not null)
            {
                await WriteFrameAsync(reply, token).ConfigureAwait(false);
                RaiseDiagnostic(SecsGemDiagnosticLevel.Info, SecsGemDiagnosticDirection.Outbound, $"回复 S{reply.Header.Stream}F{reply.Header.Function}", SecsMessageFormatter.FormatMessage("SEND", reply.Header, reply.Body));
            }
        }
        catch (Exception exception) when (!token.IsCancellationRequested && exception is not IOException)
        {
            // A handler fault ends only this transaction: the host gets S9F7 when it waits for a
            // reply, and the link stays selected.
            RaiseDiagnostic(SecsGemDiagnosticLevel.Warning, SecsGemDiagnosticDirection.Inbound, $"S{header.Stream}F{header.Function} 处理失败", $"{exception.GetType().Name}: {exception.Message}");
            if (header.WaitBit)
            {
                await WriteFrameAsync(new SecsGemErrorReplyFactory().IllegalData(header), token).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Active side: select.req right after connecting; a refusal or no answer within T6 closes the
    /// connection.
    /// </summary>
    private async Task SelectAsync(CancellationToken token)
    {
        try
        {
            HsmsFrame? reply = await ControlTransactionAsync(HsmsMessageType.SelectReq, token).ConfigureAwait(false);
            if (reply is { Header.SType: HsmsMessageType.SelectRsp, Header.Function: 0 })
            {
                return;
            }

            RaiseDiagnostic(SecsGemDiagnosticLevel.Warning, SecsGemDiagnosticDirection.Internal, "HSMS Select 失败", reply is null ? "T6 超时" : $"{reply.Header.SType} {reply.Header.Function}");
        }
        catch (Exception exception)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }

            RaiseDiagnostic(SecsGemDiagnosticLevel.Warning, SecsGemDiagnosticDirection.Internal, "HSMS Select 失败", exception.Message);
        }

        CloseConnection();
    }

    /// <summary>
    /// Passive side, T7: a connection not selected in time is closed.
    /// </summary>
    private async Task CloseUnlessSelectedAsync(CancellationToken token)
    {
        try
        {
            await Task.Delay(_options.T7, token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        if (State != HsmsConnectionState.Selected)
        {
            RaiseDiagnostic(SecsGemDiagnosticLevel.Warning, SecsGemDiagnosticDirection.Internal, "HSMS 未在 T7 内 Select，关闭连接");
            CloseConnection();
        }
    }

    /// <summary>
    /// Every LinktestInterval while selected; no answer within T6 closes the connection. Zero or
    /// less turns it off.
    /// </summary>
    private async Task LinktestLoopAsync(CancellationToken token)
    {
        if (_options.LinktestInterval <= TimeSpan.Zero)
        {
            return;
        }

        try
        {
            while (true)
            {
                await Task.Delay(_options.LinktestInterval, token).ConfigureAwait(false);
                if (State == HsmsConnectionState.Selected
                    && await ControlTransactionAsync(HsmsMessageType.LinktestReq, token).ConfigureAwait(false) is null)
                {
                    RaiseDiagnostic(SecsGemDiagnosticLevel.Warning, SecsGemDiagnosticDirection.Internal, "HSMS linktest 未在 T6 内回复，关闭连接");
                    CloseConnection();
                    return;
                }
            }
        }
        catch (Exception) when (token.IsCancellationRequested)
        {
        }
        catch (Exception exception)
        {
            RaiseDiagnostic(SecsGemDiagnosticLevel.Warning, SecsGemDiagnosticDirection.Internal, "HSMS linktest 失败，关闭连接", exception.Message);
            CloseConnection();
        }
    }

    /// <summary>
    /// Sends one control request and waits T6 for its answer; null on timeout or a dropped link.
    /// </summary>
    private async Task<HsmsFrame?> ControlTransactionAsync(HsmsMessageType messageType, CancellationToken token)
    {
        uint systemBytes = NextSystemBytes();
        var waiter = new TaskCompletionSource<HsmsFrame?>(TaskCreationOptions.RunContinuationsAsynchronously);
        _pendingReplies[systemBytes] = waiter;
        try
        {
            await WriteFrameAsync(HsmsFrame.Control(ControlSessionId, messageType, systemBytes), token).ConfigureAwait(false);
            return await waiter.Task.WaitAsync(_options.T6, token).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            return null;
        }
        finally
        {
            _pendingReplies.TryRemove(new KeyValuePair<uint, TaskCompletionSource<HsmsFrame?>>(systemBytes, waiter));
        }
    }

    private async Task WriteFrameAsync(HsmsFrame frame, CancellationToken token)
    {
        NetworkStream stream;
        lock (_sync)
        {
            stream = _stream ?? throw new InvalidOperationException("HSMS 未连接。");
        }

        byte[] bytes = HsmsFrameCodec.Encode(frame);
        await _writeLock.WaitAsync(token).ConfigureAwait(false);
        try
        {
            await stream.WriteAsync(bytes, token).ConfigureAwait(false);
        }
        finally
        {
            _writeLock.Release();
        }
    }

    /// <summary>
    /// Ends the current connection; its receive loop then cleans up.
    /// </summary>
    private void CloseConnection()
    {
        lock (_sync)
        {
            _connectionCts?.Cancel();
            _stream?.Close();
        }
    }
}
