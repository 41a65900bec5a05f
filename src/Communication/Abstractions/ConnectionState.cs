/*
 * Four connection lifecycle states; Disconnected is the zero default.
 */
namespace BRAVANIA.Communication.Abstractions;

/// <summary>
/// 通道连接状态
/// </summary>
public enum ConnectionState
{
    Disconnected = 0,
    Connecting,
    Connected,
    Disconnecting
}
