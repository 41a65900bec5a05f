/*
 * Pairs the previous and new connection state reported when a channel changes state.
 */
namespace BRAVANIA.Communication.Abstractions;

/// <summary>
/// 连接状态变化事件参数
/// </summary>
public class ConnectionStateChangedEventArgs : EventArgs
{
    public ConnectionState OldState { get; init; }
    public ConnectionState NewState { get; init; }
}
