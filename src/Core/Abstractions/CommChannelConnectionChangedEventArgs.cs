namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// Event payload that reports one channel going up or down.
/// </summary>
public sealed class CommChannelConnectionChangedEventArgs : EventArgs
{
    /// <summary>
    /// 特定通道的名称。
    /// 如果是针对整个通信服务的事件，此字段可以是服务的 Name，也可以为 null / empty，由系统设计决定。
    /// </summary>
    public string ChannelName { get; }

    /// <summary>
    /// 该通道是否已连接。
    /// true 表示已连接，false 表示已断开。
    /// </summary>
    public bool IsConnected { get; }

    /// <summary>
    /// Both values are fixed at construction and have no setters. A handler can only read them.
    /// </summary>
    public CommChannelConnectionChangedEventArgs(string channelName, bool isConnected)
    {
        ChannelName = channelName;
        IsConnected = isConnected;
    }
}
