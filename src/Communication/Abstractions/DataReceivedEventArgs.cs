/*
 * Carries bytes received by a channel with their receive time and optional source; Data defaults
 * to an empty array.
 */
namespace BRAVANIA.Communication.Abstractions;

/// <summary>
/// 数据接收事件参数
/// </summary>
public class DataReceivedEventArgs : EventArgs
{
    public byte[] Data { get; init; } = Array.Empty<byte>();
    public DateTime Timestamp { get; init; }
    /// <summary>
    /// 数据来源（串口名或客户端标识）
    /// </summary>
    public string? Source { get; init; }
}
