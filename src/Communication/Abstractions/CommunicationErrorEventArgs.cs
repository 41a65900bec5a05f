/*
 * Carries a channel failure: the exception, a readable message and when it happened.
 */
namespace BRAVANIA.Communication.Abstractions;

/// <summary>
/// 通信错误事件参数
/// </summary>
public class CommunicationErrorEventArgs : EventArgs
{
    public Exception Exception { get; init; } = null!;
    public string Message { get; init; } = string.Empty;
    public DateTime Timestamp { get; init; }
}
