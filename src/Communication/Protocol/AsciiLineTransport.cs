/*
 * Wraps a communication channel for text devices: from construction it appends every incoming
 * chunk, decoded as ASCII, to one shared buffer and signals a semaphore once per chunk.
 * WaitForAsync re-tests a caller's predicate against the whole buffer each time a chunk lands,
 * until it matches, the timeout passes or the caller cancels. RequestAsync chains ClearBuffer,
 * SendAsync and WaitForAsync for one exchange. Reads never trim the buffer; only ClearBuffer
 * empties it, so waits outside RequestAsync also see older text.
 */
using System.Text;
using BRAVANIA.Communication.Abstractions;

namespace BRAVANIA.Communication.Protocol;

/// <summary>
/// ASCII 行传输层：发送 ASCII 文本，按谓词等待回复。
/// 厂商无关，复用于串口/网络 ASCII 协议设备。
/// </summary>
public sealed class AsciiLineTransport : IDisposable
{
    private readonly ICommunicationChannel _channel;
    private readonly StringBuilder _buffer = new();
    private readonly object _bufferLock = new();
    /// <summary>
    /// Counts received chunks. Extra counts left over after ClearBuffer only cause one more
    /// predicate check in WaitForAsync, which always re-reads the buffer.
    /// </summary>
    private readonly SemaphoreSlim _dataSignal = new(0, int.MaxValue);
    private bool _disposed;

    public AsciiLineTransport(ICommunicationChannel channel)
    {
        _channel = channel ?? throw new ArgumentNullException(nameof(channel));
        // Subscribed here so text is collected from the moment the transport exists, even before
        // ConnectAsync.
        _channel.DataReceived += OnDataReceived;
    }

    public ICommunicationChannel Channel => _channel;
    public bool IsConnected => _channel.IsConnected;

    public Task<bool> ConnectAsync(CancellationToken ct = default) => _channel.ConnectAsync(ct);
    public Task DisconnectAsync(CancellationToken ct = default) => _channel.DisconnectAsync(ct);

    public void ClearBuffer()
    {
        lock (_bufferLock) { _buffer.Clear(); }
    }

    public Task<bool> SendAsync(string text, CancellationToken ct = default)
    {
        _ = text ?? throw new ArgumentNullException(nameof(text));
        // Encoding.ASCII turns any character outside 0–127 into '?', so only pure ASCII commands
        // reach the device unchanged.
        return _channel.SendAsync(Encoding.ASCII.GetBytes(text), ct);
    }

    /// <summary>阻塞等待当前缓冲区内容满足谓词，返回该整块文本；超时返回 null</summary>
    public async Task<string?> WaitForAsync(Func<string, bool> predicate, TimeSpan timeout, CancellationToken ct = default)
    {
        _ = predicate ?? throw new ArgumentNullException(nameof(predicate));

        using var timeoutCts = new CancellationTokenSource(timeout);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);

        while (true)
        {
            string buffered;
            lock (_bufferLock)
            {
                // A snapshot is taken under the lock and the predicate runs on it outside the
                // lock, so a slow predicate never blocks OnDataReceived.
                buffered = _buffer.ToString();
            }

            // Checked before the first wait so a reply already buffered returns at once instead of
            // waiting for another chunk.
            if (predicate(buffered))
            {
                return buffered;
            }

            try
            {
                await _dataSignal.WaitAsync(linked.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Caller cancellation is rethrown; only the timeout falls through to one last
                // check. For example, with predicate s => s.EndsWith("\r"), text "OK\r" arriving
                // just as time runs out is still returned rather than null.
                ct.ThrowIfCancellationRequested();

                lock (_bufferLock)
                {
                    buffered = _buffer.ToString();
                }

                return predicate(buffered) ? buffered : null;
            }
        }
    }

    /// <summary>
    /// 清空缓冲后发送命令并直接读取设备回包。
    /// 用户暂时不知道 Modbus 地址或浮动锁站地址时优先使用该方法；高效轮询仍应保存已确认地址。
    /// </summary>
    public async Task<string?> RequestAsync(
        string command,
        Func<string, bool> predicate,
        TimeSpan timeout,
        CancellationToken ct = default)
    {
        // Cleared before sending so leftover text from an earlier reply cannot satisfy the
        // predicate. A false from SendAsync yields null; exceptions from the channel pass straight
        // through.
        ClearBuffer();
        if (!await SendAsync(command, ct).ConfigureAwait(false))
            return null;

        return await WaitForAsync(predicate, timeout, ct).ConfigureAwait(false);
    }

    private void OnDataReceived(object? sender, DataReceivedEventArgs e)
    {
        // Empty chunks neither change the buffer nor wake a waiter.
        if (e.Data.Length == 0) return;
        lock (_bufferLock) { _buffer.Append(Encoding.ASCII.GetString(e.Data)); }
        _dataSignal.Release();
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        // The handler is detached before the semaphore it releases is disposed; the channel itself
        // is left connected and undisposed.
        _channel.DataReceived -= OnDataReceived;
        _dataSignal.Dispose();
    }
}
