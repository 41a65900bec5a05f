namespace BRAVANIA.Communication.Abstractions;

/// <summary>
/// 通信通道（串口、TCP 等）
/// </summary>
public interface ICommunicationChannel : IDisposable
{
    /// <summary>
    /// 通道名称
    /// </summary>
    string Name { get; }

    /// <summary>
    /// 是否已连接
    /// </summary>
    bool IsConnected { get; }

    /// <summary>
    /// 连接状态变化事件
    /// </summary>
    event EventHandler<ConnectionStateChangedEventArgs>? ConnectionStateChanged;

    /// <summary>
    /// 数据接收事件
    /// </summary>
    event EventHandler<DataReceivedEventArgs>? DataReceived;

    /// <summary>
    /// 错误发生事件
    /// </summary>
    event EventHandler<CommunicationErrorEventArgs>? ErrorOccurred;

    /// <summary>
    /// 连接（或启动）通道
    /// </summary>
    Task<bool> ConnectAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// 断开（或停止）通道
    /// </summary>
    Task DisconnectAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// 发送数据
    /// </summary>
    Task<bool> SendAsync(byte[] data, CancellationToken cancellationToken = default);

    /// <summary>
    /// 发送数据并等待回复；无回复返回 null
    /// </summary>
    Task<byte[]?> SendAndReceiveAsync(byte[] data, int timeoutMs = 1000, CancellationToken cancellationToken = default);
}
