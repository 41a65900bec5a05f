/*
 * Throttles repeated failure logs. ShouldLog lets a message through only when its text differs
 * from the last one, and otherwise counts the repeat. Recovered ends the failure run, reports the
 * count and resets both fields. Both methods share one lock.
 */
namespace BRAVANIA.Core.Diagnostics;

/// <summary>
/// 连续失败日志闸门：同一失败文本只记录第一次，其余计数；恢复时报告被抑制的次数。
/// </summary>
public sealed class FailureLogGate
{
    private readonly object _sync = new();
    private string? _lastMessage;
    private int _suppressed;

    /// <summary>首次（或文本变化的）失败返回 true；重复失败返回 false 并计数。</summary>
    public bool ShouldLog(string message)
    {
        lock (_sync)
        {
            if (_lastMessage == message)
            {
                _suppressed++;
                return false;
            }

            // A new text replaces only the last message, not the count. For example, A, A, B, B
            // gives true, false, true, false, and Recovered then reports 2.
            _lastMessage = message;
            return true;
        }
    }

    /// <summary>失败序列结束时返回一次 true，给出被抑制次数并复位。</summary>
    public bool Recovered(out int suppressed)
    {
        lock (_sync)
        {
            suppressed = _suppressed;
            // Without a recorded failure there is no run to end, so false is returned and nothing
            // is reset.
            if (_lastMessage is null)
            {
                return false;
            }

            _lastMessage = null;
            _suppressed = 0;
            return true;
        }
    }
}
