/*
 * Declares a spool of messages stamped with creation time and reason, with a size cap passed on
 * each enqueue.
 */
using BRAVANIA.SecsGem.Secs2;

namespace BRAVANIA.SecsGem.Gem.Abstractions;

public sealed record SecsGemSpooledMessage(SecsMessage Message, DateTime CreatedAt, string Reason);

public interface ISecsGemSpoolService
{
    int Count { get; }
    bool IsSpoolable(SecsMessage message);
    bool TryEnqueue(SecsMessage message, string reason, int maxMessages);
    SecsGemSpooledMessage? Peek();
    /// <summary>
    /// Peek, TryDequeue and Clear each have an overload that takes a stream and function pair.
    /// </summary>
    SecsGemSpooledMessage? Peek(byte stream, byte function);
    bool TryDequeue(out SecsGemSpooledMessage? message);
    bool TryDequeue(byte stream, byte function, out SecsGemSpooledMessage? message);
    int Clear();
    int Clear(byte stream, byte function);
}
