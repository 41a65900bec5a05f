/*
 * Puts System.IO.Ports.SerialPort behind the channel interface. ConnectAsync opens the port, sets
 * Connected and starts a background loop that polls the port every 10 ms and raises DataReceived
 * with each chunk read. SendAsync runs writes one at a time under _sendLock. SendAndReceiveAsync
 * holds _receiveLock for a whole request/reply exchange, and while it does, the loop skips
 * reading, so the reply goes to the caller and not to DataReceived. State changes go through
 * ChangeState, which raises ConnectionStateChanged; failures are logged and reported through
 * ErrorOccurred, and most public methods return false or null instead of throwing.
 */
using Microsoft.Extensions.Logging;
using BRAVANIA.Communication.Abstractions;
using System.IO.Ports;
using System.Text;
using BRAVANIA.Core.Diagnostics;

namespace BRAVANIA.Communication.Serial;

/// <summary>
/// 串口通道
/// </summary>
public class SerialPortChannel : ICommunicationChannel
{
    private readonly SerialPortConfig _config;
    private readonly ILogger<SerialPortChannel>? _logger;
    private SerialPort? _serialPort;
    private readonly object _stateLock = new();
    private readonly SemaphoreSlim _sendLock = new(1, 1);
    /// <summary>
    /// Used only by the receive loop: ShouldLog decides whether each loop error is logged, and
    /// Recovered, checked after every pass, triggers the single recovery message with its
    /// suppressed count.
    /// </summary>
    private readonly FailureLogGate _receiveFailureGate = new();
    /// <summary>
    /// Allows only one request/reply exchange at a time, and the receive loop reads only while it
    /// is free; SendAsync calls made outside it can still slip between its send and its read.
    /// </summary>
    private readonly SemaphoreSlim _receiveLock = new(1, 1);
    /// <summary>
    /// Written only inside ChangeState under _stateLock, but read without the lock by IsConnected,
    /// hence volatile.
    /// </summary>
    private volatile ConnectionState _state = ConnectionState.Disconnected;
    /// <summary>
    /// Created fresh on each connect; DisconnectAsync and Dispose cancel it to stop the receive
    /// loop.
    /// </summary>
    private CancellationTokenSource? _receiveCts;
    private bool _disposed;

    public string Name => _config.PortName;
    /// <summary>
    /// Both the state flag and the port's own IsOpen must agree, so a port that closes underneath
    /// makes the receive loop exit and sends fail fast.
    /// </summary>
    public bool IsConnected => _state == ConnectionState.Connected && (_serialPort?.IsOpen ?? false);
    public event EventHandler<ConnectionStateChangedEventArgs>? ConnectionStateChanged;
    public event EventHandler<DataReceivedEventArgs>? DataReceived;
    public event EventHandler<CommunicationErrorEventArgs>? ErrorOccurred;

    public SerialPortChannel(SerialPortConfig config, ILogger<SerialPortChannel>? logger = null)
    {
        _config = config ?? throw new ArgumentNullException(nameof(config));
        _logger = logger;
    }

    public async Task<bool> ConnectAsync(CancellationToken cancellationToken = default)
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(SerialPortChannel));

        // An already-open channel is kept as it is and reported as success without reopening the
        // port.
        if (IsConnected)
        {
            _logger?.LogWarning("串口 {PortName} 已连接", _config.PortName);
            return true;
        }

        try
        {
            ChangeState(ConnectionState.Connecting);

            _serialPort = new SerialPort
            {
                PortName = _config.PortName,
                BaudRate = _config.BaudRate,
                DataBits = _config.DataBits,
                Parity = _config.Parity,
                StopBits = _config.StopBits,
                Handshake = _config.Handshake,
                ReadTimeout = _config.ReadTimeoutMs,
                WriteTimeout = _config.WriteTimeoutMs,
                DtrEnable = _config.DtrEnable,
                RtsEnable = _config.RtsEnable,
                Encoding = Encoding.GetEncoding(_config.Encoding)
            };

            // Open blocks, so it runs on the thread pool; the token only stops the task from
            // starting and cannot interrupt an Open in progress.
            await Task.Run(() => _serialPort.Open(), cancellationToken);
            // Connected is set before the loop starts, so the loop's first IsConnected check sees it.
            ChangeState(ConnectionState.Connected);
            _receiveCts = new CancellationTokenSource();
            // The loop is started without awaiting, so ConnectAsync returns once the port is open,
            // and errors in the loop are reported through ErrorOccurred rather than to this
            // caller.
            _ = Task.Run(() => ReceiveLoopAsync(_receiveCts.Token), _receiveCts.Token);

            _logger?.LogInformation("串口 {PortName} 连接成功 - {BaudRate},{DataBits},{Parity},{StopBits}",
                _config.PortName, _config.BaudRate, _config.DataBits, _config.Parity, _config.StopBits);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or TimeoutException or OperationCanceledException)
        {
            ChangeState(ConnectionState.Disconnected);
            _logger?.LogError(ex, "串口 {PortName} 连接失败", _config.PortName);
            OnError(ex, $"连接失败: {ex.Message}");
            return false;
        }
    }

    public async Task DisconnectAsync(CancellationToken cancellationToken = default)
    {
        if (_disposed)
            return;

        try
        {
            // The receive loop is cancelled before the port is closed, so it does not start a new
            // read on a port that is shutting down.
            ChangeState(ConnectionState.Disconnecting);

            _receiveCts?.Cancel();
            _receiveCts?.Dispose();
            _receiveCts = null;

            if (_serialPort?.IsOpen ?? false)
            {
                await Task.Run(() =>
                {
                    // Pending input and output are discarded before Close, so bytes left in either
                    // buffer are lost rather than delivered after disconnect.
                    _serialPort.DiscardInBuffer();
                    _serialPort.DiscardOutBuffer();
                    _serialPort.Close();
                }, cancellationToken);
            }

            _serialPort?.Dispose();
            _serialPort = null;

            ChangeState(ConnectionState.Disconnected);
            _logger?.LogInformation("串口 {PortName} 已断开", _config.PortName);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or TimeoutException or OperationCanceledException)
        {
            _logger?.LogError(ex, "串口 {PortName} 断开失败", _config.PortName);
            OnError(ex, $"断开失败: {ex.Message}");
        }
    }

    /// <summary>
    /// Disposal and a closed port throw rather than return false; false means only that the write
    /// itself failed or was cancelled.
    /// </summary>
    public async Task<bool> SendAsync(byte[] data, CancellationToken cancellationToken = default)
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(SerialPortChannel));
        if (!IsConnected)
            throw new InvalidOperationException("串口未连接");

        // This wait sits outside the try, so cancellation here throws OperationCanceledException
        // instead of returning false, and no lock is held to release.
        await _sendLock.WaitAsync(cancellationToken);

        try
        {
            // Write blocks until the bytes are handed over or WriteTimeoutMs passes; a timeout
            // surfaces as TimeoutException and becomes false.
            await Task.Run(() => _serialPort!.Write(data, 0, data.Length), cancellationToken);

            _logger?.LogDebug("串口 {PortName} 发送 {Length} 字节", _config.PortName, data.Length);

            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or TimeoutException or OperationCanceledException)
        {
            _logger?.LogError(ex, "串口 {PortName} 发送失败", _config.PortName);
            OnError(ex, $"发送失败: {ex.Message}");
            return false;
        }
        finally
        {
            _sendLock.Release();
        }
    }

    public async Task<byte[]?> SendAndReceiveAsync(byte[] data, int timeoutMs = 1000, CancellationToken cancellationToken = default)
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(SerialPortChannel));

        if (!IsConnected)
            throw new InvalidOperationException("串口未连接");

        await _receiveLock.WaitAsync(cancellationToken);

        try
        {
            // Stale input is dropped before sending so earlier unsolicited bytes cannot be read
            // back as part of this reply.
            _serialPort!.DiscardInBuffer();

            if (!await SendAsync(data, cancellationToken))
                return null;

            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // The overall timeout starts after the send completes and ends the loop even if no
            // byte ever arrives.
            cts.CancelAfter(timeoutMs);
            var buffer = new byte[4096];
            var receivedData = new List<byte>();
            var lastByteTime = DateTime.Now;

            try
            {
                // A reply ends when no new byte has come for InterByteTimeoutMs after the first
                // byte. With the defaults (1000 ms overall, 50 ms gap), a device that sends 8
                // bytes within 5 ms gives those 8 bytes after roughly 55 ms; one that stays silent
                // gives null after about 1000 ms.
                while (!cts.Token.IsCancellationRequested)
                {
                    // The background receive loop leaves the port alone while _receiveLock is held,
                    // so every reply byte comes here.
                    if (_serialPort.BytesToRead > 0)
                    {
                        var bytesRead = await Task.Run(() => _serialPort.Read(buffer, 0, Math.Min(buffer.Length, _serialPort.BytesToRead)), cts.Token);
                        receivedData.AddRange(buffer.Take(bytesRead));
                        lastByteTime = DateTime.Now;
                    }
                    else if (receivedData.Count > 0)
                    {
                        // 已收到数据，检查帧间超时
                        if ((DateTime.Now - lastByteTime).TotalMilliseconds > _config.InterByteTimeoutMs)
                            break;
                    }

                    await Task.Delay(1, cts.Token);
                }
            }
            catch (OperationCanceledException)
            {
                _logger?.LogWarning("串口 {PortName} 接收超时", _config.PortName);
            }

            return receivedData.Count > 0 ? receivedData.ToArray() : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or TimeoutException or OperationCanceledException)
        {
            _logger?.LogError(ex, "串口 {PortName} 发送接收失败", _config.PortName);
            OnError(ex, $"发送接收失败: {ex.Message}");
            return null;
        }
        finally
        {
            _receiveLock.Release();
        }
    }

    /// <summary>
    /// Runs until its token is cancelled or IsConnected turns false, polling every 10 ms; after an
    /// error it raises ErrorOccurred and waits 200 ms before trying again.
    /// </summary>
    private async Task ReceiveLoopAsync(CancellationToken cancellationToken)
    {
        var buffer = new byte[4096];

        while (!cancellationToken.IsCancellationRequested && IsConnected)
        {
            try
            {
                // The port is read only while no exchange holds _receiveLock; DataReceived is raised
                // after the lock is released, so a handler may start an exchange itself.
                byte[]? data = null;
                // Wait(0) never blocks; while an exchange holds the lock, this pass skips reading
                // and just sleeps.
                if (_receiveLock.Wait(0))
                {
                    try
                    {
                        if (_serialPort?.BytesToRead > 0)
                        {
                            var bytesRead = await Task.Run(() => _serialPort.Read(buffer, 0, Math.Min(buffer.Length, _serialPort.BytesToRead)), cancellationToken);
                            if (bytesRead > 0)
                            {
                                // The bytes are copied into a new array because the 4096-byte
                                // buffer is reused on the next pass while handlers may keep the
                                // data.
                                data = new byte[bytesRead];
                                Array.Copy(buffer, data, bytesRead);
                            }
                        }
                    }
                    finally
                    {
                        _receiveLock.Release();
                    }
                }
                if (data != null)
                    OnDataReceived(data);

                await Task.Delay(10, cancellationToken);
                // 进入稳态后每轮都会读一次；恢复仅记录一次。
                if (_receiveFailureGate.Recovered(out var suppressed))
                    _logger?.LogInformation(
                        "串口 {PortName} 接收已恢复（其间抑制 {Suppressed} 条重复异常日志）",
                        _config.PortName, suppressed);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or TimeoutException or OperationCanceledException)
            {
                if (_receiveFailureGate.ShouldLog(ex.Message))
                    _logger?.LogError(ex, "串口 {PortName} 接收循环异常", _config.PortName);
                OnError(ex, $"接收异常: {ex.Message}");

                try
                {
                    await Task.Delay(200, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }
    }

    private void ChangeState(ConnectionState newState)
    {
        ConnectionState oldState;
        // Swapping old and new under the lock keeps each reported OldState/NewState pair
        // consistent when calls race; the event is raised after the lock is released, and it is
        // raised even when the state does not change.
        lock (_stateLock)
        {
            oldState = _state;
            _state = newState;
        }

        ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs { OldState = oldState, NewState = newState });
    }

    private void OnDataReceived(byte[] data)
    {
        // Timestamp is local time taken when the event is raised, not when the bytes reached the
        // port.
        DataReceived?.Invoke(this, new DataReceivedEventArgs
        {
            Data = data,
            Timestamp = DateTime.Now,
            Source = _config.PortName
        });
    }

    private void OnError(Exception exception, string message)
    {
        ErrorOccurred?.Invoke(this, new CommunicationErrorEventArgs
        {
            Exception = exception,
            Message = message,
            Timestamp = DateTime.Now
        });
    }

    /// <summary>
    /// After this, ConnectAsync, SendAsync and SendAndReceiveAsync throw ObjectDisposedException
    /// and DisconnectAsync returns quietly. No ConnectionStateChanged event is raised, and the port
    /// is disposed without the buffer discards done in DisconnectAsync.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
            return;

        _disposed = true;
        _receiveCts?.Cancel();
        _receiveCts?.Dispose();
        _serialPort?.Dispose();
        _sendLock.Dispose();
        _receiveLock.Dispose();
        GC.SuppressFinalize(this);
    }
}
