/*
 * Runs a TCP server on every local IPv4 address at the configured port and tracks each accepted
 * client in a concurrent dictionary keyed by its id. ConnectAsync starts the listener and a
 * background accept loop; every accepted client then gets its own polling receive loop that raises
 * DataReceived with that client's id as the source. SendAsync writes the same bytes to every
 * tracked client, while SendToClientAsync targets one. One cancellation token source, created per
 * start, ends the accept loop and all receive loops together. ConnectAsync must run first, since
 * SendAsync throws until the state is Connected.
 */
using BRAVANIA.Communication.Abstractions;
using BRAVANIA.Core.Diagnostics;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace BRAVANIA.Communication.Tcp;

/// <summary>
/// TCP服务器通信通道实现
/// </summary>
public class TcpServerChannel : ICommunicationChannel
{
    private readonly TcpServerConfig _config;
    private readonly ILogger<TcpServerChannel>? _logger;
    private TcpListener? _listener;
    private ConnectionState _state;
    /// <summary>
    /// Keyed by client id, the remote endpoint text or a GUID. Written by the accept loop and
    /// emptied by DisconnectClientAsync from receive loops and DisconnectAsync at once, hence the
    /// concurrent type.
    /// </summary>
    private readonly ConcurrentDictionary<string, ClientConnection> _clients = new();
    /// <summary>
    /// Created anew by each successful ConnectAsync; its token is shared by the accept loop and
    /// every receive loop, so one Cancel stops them all.
    /// </summary>
    private CancellationTokenSource? _acceptCts;
    private bool _disposed;
    private readonly FailureLogGate _acceptFailureGate = new();

    /// <summary>
    /// 通道名称
    /// </summary>
    public string Name => $"0.0.0.0:{_config.LocalPort}";

    /// <summary>
    /// 是否已连接（服务器已启动）
    /// </summary>
    public bool IsConnected => _state == ConnectionState.Connected;

    /// <summary>
    /// 当前连接的客户端数量
    /// </summary>
    public int ClientCount => _clients.Count;

    /// <summary>
    /// 连接状态变化事件
    /// </summary>
    public event EventHandler<ConnectionStateChangedEventArgs>? ConnectionStateChanged;

    /// <summary>
    /// 数据接收事件
    /// </summary>
    public event EventHandler<DataReceivedEventArgs>? DataReceived;

    /// <summary>
    /// 错误发生事件
    /// </summary>
    public event EventHandler<CommunicationErrorEventArgs>? ErrorOccurred;

    /// <summary>
    /// 客户端连接事件
    /// </summary>
    public event EventHandler<ClientConnectionEventArgs>? ClientConnected;

    /// <summary>
    /// 客户端断开事件
    /// </summary>
    public event EventHandler<ClientConnectionEventArgs>? ClientDisconnected;

    /// <summary>
    /// 初始化TCP服务器通道
    /// </summary>
    /// <param name="config">TCP服务器配置</param>
    /// <param name="logger">日志记录器</param>
    public TcpServerChannel(TcpServerConfig config, ILogger<TcpServerChannel>? logger = null)
    {
        // A null config fails here rather than at the first use of LocalPort.
        _config = config ?? throw new ArgumentNullException(nameof(config));
        _logger = logger;
    }

    /// <summary>
    /// 启动TCP服务器
    /// </summary>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>启动是否成功</returns>
    public async Task<bool> ConnectAsync(CancellationToken cancellationToken = default)
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(TcpServerChannel));

        // A second start while running keeps the existing listener and loops and still reports
        // success.
        if (IsConnected)
        {
            _logger?.LogWarning("TCP服务器 {Name} 已启动", Name);
            return true;
        }

        try
        {
            // Connecting is raised before the listener starts, so a failed start is seen by
            // subscribers as Connecting followed by Disconnected.
            ChangeState(ConnectionState.Connecting);
            _listener = new TcpListener(IPAddress.Any, _config.LocalPort);
            // MaxConnections is passed as the listen backlog, which bounds the queue of
            // connections not yet accepted; clients already in _clients are not counted against
            // it.
            _listener.Start(_config.MaxConnections);

            _acceptCts = new CancellationTokenSource();
            _ = Task.Run(() => AcceptClientsAsync(_acceptCts.Token), _acceptCts.Token);

            ChangeState(ConnectionState.Connected);
            _logger?.LogInformation("TCP服务器 {Name} 启动成功，最大连接数: {MaxConnections}", Name, _config.MaxConnections);
            return true;
        }
        catch (Exception ex) when (ex is IOException or SocketException or ObjectDisposedException)
        {
            ChangeState(ConnectionState.Disconnected);
            _logger?.LogError(ex, "TCP服务器 {Name} 启动失败", Name);
            OnError(ex, $"启动失败: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// 停止TCP服务器
    /// </summary>
    /// <param name="cancellationToken">取消令牌</param>
    public async Task DisconnectAsync(CancellationToken cancellationToken = default)
    {
        if (_disposed)
            return;

        try
        {
            // Disconnecting and then Disconnected are raised even if the server was never started.
            ChangeState(ConnectionState.Disconnecting);

            _acceptCts?.Cancel();
            _acceptCts?.Dispose();
            _acceptCts = null;

            // ConcurrentDictionary.Values returns a snapshot, so DisconnectClientAsync can remove
            // entries while this loop runs.
            foreach (var client in _clients.Values)
            {
                await DisconnectClientAsync(client);
            }

            _clients.Clear();
            // The listener is stopped only after the clients are closed; the accept loop has
            // already been told to stop through the token.
            _listener?.Stop();
            _listener = null;

            ChangeState(ConnectionState.Disconnected);
            _logger?.LogInformation("TCP服务器 {Name} 已停止", Name);
        }
        catch (Exception ex) when (ex is IOException or SocketException or ObjectDisposedException)
        {
            _logger?.LogError(ex, "TCP服务器 {Name} 停止失败", Name);
            OnError(ex, $"停止失败: {ex.Message}");
        }
    }

    /// <summary>
    /// 向所有客户端发送数据
    /// </summary>
    /// <param name="data">要发送的数据</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>发送是否成功</returns>
    public async Task<bool> SendAsync(byte[] data, CancellationToken cancellationToken = default)
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(TcpServerChannel));

        if (!IsConnected)
            throw new InvalidOperationException("TCP服务器未启动");

        var success = true;
        // Clients are written to one after another, and a failure does not skip the rest. With
        // three clients where one write fails, the other two still receive the data and the result
        // is false. With no clients the result is true.
        foreach (var client in _clients.Values)
        {
            if (!await SendToClientAsync(client, data, cancellationToken))
            {
                success = false;
            }
        }
        return success;
    }

    /// <summary>
    /// 向指定客户端发送数据
    /// </summary>
    /// <param name="clientId">客户端ID</param>
    /// <param name="data">要发送的数据</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>发送是否成功</returns>
    public async Task<bool> SendToClientAsync(string clientId, byte[] data, CancellationToken cancellationToken = default)
    {
        // An unknown id only logs a warning and returns false; no ErrorOccurred event is raised.
        // This overload does not check whether the server is disposed or started.
        if (_clients.TryGetValue(clientId, out var client))
        {
            return await SendToClientAsync(client, data, cancellationToken);
        }
        _logger?.LogWarning("客户端 {ClientId} 不存在", clientId);
        return false;
    }

    /// <summary>
    /// 发送并接收数据（服务器模式不支持此操作）
    /// </summary>
    /// <param name="data">要发送的数据</param>
    /// <param name="timeoutMs">超时时间（毫秒）</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>接收到的数据</returns>
    public Task<byte[]?> SendAndReceiveAsync(byte[] data, int timeoutMs = 1000, CancellationToken cancellationToken = default)
    {
        // Replies cannot be matched to a request when many clients share the channel, so this
        // always throws.
        throw new NotSupportedException("TCP服务器不支持SendAndReceive操作");
    }

    /// <summary>
    /// 接受客户端连接
    /// </summary>
    private async Task AcceptClientsAsync(CancellationToken cancellationToken)
    {
        // The loop ends on cancellation or once DisconnectAsync clears the listener.
        while (!cancellationToken.IsCancellationRequested && _listener != null)
        {
            try
            {
                var tcpClient = await _listener.AcceptTcpClientAsync(cancellationToken);
                // The id is the remote endpoint text, such as an address and port, and a random
                // GUID only when no endpoint is available.
                var clientId = tcpClient.Client.RemoteEndPoint?.ToString() ?? Guid.NewGuid().ToString();

                _logger?.LogInformation("新客户端连接: {ClientId}", clientId);

                var client = new ClientConnection
                {
                    Id = clientId,
                    TcpClient = tcpClient,
                    Stream = tcpClient.GetStream(),
                    ConnectedTime = DateTime.Now
                };

                // A duplicate id, an endpoint already tracked, is refused and the new socket is
                // closed, so the existing entry stays untouched.
                if (!_clients.TryAdd(clientId, client))
                {
                    _logger?.LogError("客户端 {ClientId} 添加失败", clientId);
                    tcpClient.Close();
                    tcpClient.Dispose();
                    continue;
                }

                ClientConnected?.Invoke(this, new ClientConnectionEventArgs { ClientId = clientId });

                // The receive loop gets the accept token, so stopping the server also ends this
                // client's loop.
                _ = Task.Run(() => ReceiveFromClientAsync(client, cancellationToken), cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Cancellation from DisconnectAsync or Dispose ends the loop quietly; socket
                // errors are reported and the loop tries again.
                break;
            }
            catch (Exception ex) when (ex is IOException or SocketException or ObjectDisposedException)
            {
                _logger?.LogError(ex, "接受客户端连接异常");
                OnError(ex, $"接受客户端连接异常: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// 接收单个客户端的数据
    /// </summary>
    private async Task ReceiveFromClientAsync(ClientConnection client, CancellationToken cancellationToken)
    {
        // Reads are at most 4096 bytes, so one large send from a client can arrive as several
        // DataReceived events, and TCP may also join several sends into one.
        var buffer = new byte[4096];
        while (!cancellationToken.IsCancellationRequested && client.TcpClient.Connected)
        {
            try
            {
                // Reading only when data is available or the peer has closed (the socket then polls
                // readable with no data), then sleeping 10 ms, polls the stream instead of blocking
                // in ReadAsync; incoming data can wait up to about 10 ms before it is read.
                if (client.Stream.DataAvailable || client.TcpClient.Client.Poll(0, SelectMode.SelectRead))
                {
                    var bytesRead = await client.Stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                    if (bytesRead > 0)
                    {
                        // The buffer is reused for every read, so each event gets its own copy of
                        // exactly the bytes read.
                        var data = new byte[bytesRead];
                        Array.Copy(buffer, data, bytesRead);
                        OnDataReceived(data, client.Id);
                    }
                    else
                    {
                        // A read of zero bytes means the peer closed the connection in an orderly
                        // way.
                        _logger?.LogInformation("客户端 {ClientId} 连接已关闭", client.Id);
                        break;
                    }
                }
                // Cancellation during this delay throws OperationCanceledException and leaves the
                // loop through the handler below.
                await Task.Delay(10, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex) when (ex is IOException or SocketException or ObjectDisposedException)
            {
                _logger?.LogError(ex, "客户端 {ClientId} 接收异常", client.Id);
                OnError(ex, $"客户端 {client.Id} 接收异常: {ex.Message}");
                // An error ends only this client's loop; other clients keep running.
                break;
            }
        }
        // Every way out of the loop goes through here, so a client that leaves is removed and
        // announced.
        await DisconnectClientAsync(client);
    }

    /// <summary>
    /// 向客户端发送数据
    /// </summary>
    private async Task<bool> SendToClientAsync(ClientConnection client, byte[] data, CancellationToken cancellationToken)
    {
        try
        {
            // Flushing after the write returns only when the stream has taken the data.
            // Cancellation is not caught here and goes to the caller.
            await client.Stream.WriteAsync(data, 0, data.Length, cancellationToken);
            await client.Stream.FlushAsync(cancellationToken);
            _logger?.LogDebug("向客户端 {ClientId} 发送 {Length} 字节", client.Id, data.Length);
            return true;
        }
        catch (Exception ex) when (ex is IOException or SocketException or ObjectDisposedException)
        {
            _logger?.LogError(ex, "向客户端 {ClientId} 发送失败", client.Id);
            OnError(ex, $"向客户端 {client.Id} 发送失败: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// 断开客户端连接
    /// </summary>
    private async Task DisconnectClientAsync(ClientConnection client)
    {
        try
        {
            // TryRemove lets exactly one caller close the client and raise ClientDisconnected,
            // even when its receive loop and DisconnectAsync both get here.
            if (_clients.TryRemove(client.Id, out _))
            {
                client.Stream?.Close();
                client.Stream?.Dispose();
                client.TcpClient?.Close();
                client.TcpClient?.Dispose();

                _logger?.LogInformation("客户端 {ClientId} 已断开", client.Id);
                ClientDisconnected?.Invoke(this, new ClientConnectionEventArgs { ClientId = client.Id });
            }
        }
        catch (Exception ex) when (ex is IOException or SocketException or ObjectDisposedException)
        {
            _logger?.LogError(ex, "断开客户端 {ClientId} 失败", client.Id);
        }
    }

    /// <summary>
    /// 更改连接状态
    /// </summary>
    private void ChangeState(ConnectionState newState)
    {
        var oldState = _state;
        _state = newState;
        // The event is raised on every call, even when the new state equals the old one, and it
        // runs synchronously on the calling thread.
        ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs { OldState = oldState, NewState = newState });
    }

    /// <summary>
    /// 触发数据接收事件
    /// </summary>
    private void OnDataReceived(byte[] data, string clientId)
    {
        // Handlers run on the client's receive task, so a slow handler delays the next read from
        // that client.
        DataReceived?.Invoke(this, new DataReceivedEventArgs { Data = data, Timestamp = DateTime.Now, Source = clientId });
    }

    /// <summary>
    /// 触发错误事件
    /// </summary>
    private void OnError(Exception exception, string message)
    {
        ErrorOccurred?.Invoke(this, new CommunicationErrorEventArgs { Exception = exception, Message = message, Timestamp = DateTime.Now });
    }

    /// <summary>
    /// 释放资源
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
            return;

        // Marking disposed first makes later ConnectAsync and SendAsync throw and DisconnectAsync
        // do nothing.
        _disposed = true;
        _acceptCts?.Cancel();
        _acceptCts?.Dispose();

        // Streams are disposed directly, without ClientDisconnected events or a state change; the
        // receive loops then end through cancellation or ObjectDisposedException.
        foreach (var client in _clients.Values)
        {
            client.Stream?.Dispose();
            client.TcpClient?.Dispose();
        }

        _clients.Clear();
        _listener?.Stop();

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Holds one accepted socket with the stream taken from it once at accept time, so reads and
    /// writes for that client share a single NetworkStream.
    /// </summary>
    private class ClientConnection
    {
        public string Id { get; set; } = string.Empty;
        public TcpClient TcpClient { get; set; } = null!;
        public NetworkStream Stream { get; set; } = null!;
        public DateTime ConnectedTime { get; set; }
    }
}
