/*
 * Keeps a bounded FIFO of unsolicited S5F1 and S6F11 messages, each stored with its local enqueue
 * time and a reason. TryEnqueue trims the oldest entries to fit the caller's limit. Peek,
 * TryDequeue and Clear work either on the head or on messages with a given stream and function.
 * Every access to the queue, including Count, takes the same lock, so callers on different threads
 * don't interleave.
 */
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Secs2;
using System;
using System.Collections.Generic;
using System.Linq;
namespace BRAVANIA.SecsGem.Gem.Services;
/// <summary>
/// GEM Spooling 服务。
/// </summary>
public sealed class SecsGemSpoolService : ISecsGemSpoolService
{
    private readonly object _sync = new();
    private readonly Queue<SecsGemSpooledMessage> _messages = new();
    /// <summary>
    /// 当前消息数。
    /// </summary>
    public int Count
    {
        get
        {
            lock (_sync)
            {
                return _messages.Count;
            }
        }
    }
    /// <summary>
    /// 是否可作为主动消息 Spool。
    /// </summary>
    public bool IsSpoolable(SecsMessage message) => !message.WaitBit && IsSupportedSpoolMessage(message.Stream, message.Function);
    /// <summary>
    /// 尝试入队并维持最大容量。
    /// </summary>
    public bool TryEnqueue(SecsMessage message, string reason, int maxMessages)
    {
        // Messages that expect a reply (WaitBit set) or have other stream/function pairs are
        // refused, as is a limit of zero or less; the queue is left untouched.
        if (!IsSpoolable(message) || maxMessages <= 0)
        {
            return false;
        }
        lock (_sync)
        {
            // Oldest entries are dropped until there is room, so a smaller limit can remove
            // several: with 5 queued and maxMessages 3, three are removed and the new one makes 3.
            while (_messages.Count >= maxMessages)
            {
                _messages.Dequeue();
            }
            _messages.Enqueue(new SecsGemSpooledMessage(message, DateTime.Now, reason));
            return true;
        }
    }
    /// <summary>
    /// 查看队首。
    /// </summary>
    public SecsGemSpooledMessage Peek()
    {
        lock (_sync)
        {
            // Returns null instead of throwing when the queue is empty.
            return _messages.Count == 0 ? null : _messages.Peek();
        }
    }
    /// <summary>
    /// 查看匹配 Stream/Function 的第一条消息。
    /// </summary>
    public SecsGemSpooledMessage Peek(byte stream, byte function)
    {
        lock (_sync)
        {
            // The matched item stays queued; null when nothing matches.
            return _messages.FirstOrDefault(item => item.Message.Stream == stream && item.Message.Function == function);
        }
    }
    /// <summary>
    /// 出队队首。
    /// </summary>
    public bool TryDequeue(out SecsGemSpooledMessage message)
    {
        lock (_sync)
        {
            if (_messages.Count == 0)
            {
                message = null;
                return false;
            }
            message = _messages.Dequeue();
            return true;
        }
    }
    /// <summary>
    /// 出队匹配 Stream/Function 的第一条消息。
    /// </summary>
    public bool TryDequeue(byte stream, byte function, out SecsGemSpooledMessage message)
    {
        lock (_sync)
        {
            message = null;
            // Drains the whole queue, takes out only the first match, and puts the rest back in
            // their original order: from S6F11a, S5F1, S6F11b a request for 6/11 returns S6F11a
            // and leaves S5F1, S6F11b.
            var retained = new Queue<SecsGemSpooledMessage>();
            var found = false;
            while (_messages.Count > 0)
            {
                var item = _messages.Dequeue();
                if (!found && item.Message.Stream == stream && item.Message.Function == function)
                {
                    message = item;
                    found = true;
                    continue;
                }
                retained.Enqueue(item);
            }
            while (retained.Count > 0)
            {
                _messages.Enqueue(retained.Dequeue());
            }
            return found;
        }
    }
    /// <summary>
    /// 清空全部消息。
    /// </summary>
    public int Clear()
    {
        lock (_sync)
        {
            var removed = _messages.Count;
            _messages.Clear();
            return removed;
        }
    }
    /// <summary>
    /// 清空匹配消息。
    /// </summary>
    public int Clear(byte stream, byte function)
    {
        lock (_sync)
        {
            // Removes every match, not just the first, and returns how many were dropped.
            var retained = _messages.Where(item => item.Message.Stream != stream || item.Message.Function != function).ToArray();
            var removed = _messages.Count - retained.Length;
            _messages.Clear();
            foreach (var item in retained)
            {
                _messages.Enqueue(item);
            }
            return removed;
        }
    }
    /// <summary>
    /// Only these two stream/function pairs can be spooled.
    /// </summary>
    private static bool IsSupportedSpoolMessage(byte stream, byte function)
        => stream == 5 && function == 1
        || stream == 6 && function == 11;
}
