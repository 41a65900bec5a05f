/*
 * Base for events: each instance gets a new Guid, the local time with offset at construction, and
 * its type name as Source.
 */
namespace BRAVANIA.Core.Events;

/// <summary>
/// 事件基类：生成事件 Id、时间戳，事件源为事件类型名。
/// </summary>
public abstract class BRAVANIAEventBase : ISDMEvent
{
    protected BRAVANIAEventBase()
    {
        // GetType returns the derived type, so Source names the concrete subclass.
        Source = GetType().Name;
    }

    /// <summary>事件唯一标识。</summary>
    public Guid EventId { get; } = Guid.NewGuid();

    /// <summary>发生时间。</summary>
    public DateTimeOffset Timestamp { get; } = DateTimeOffset.Now;

    /// <summary>事件源。</summary>
    public string Source { get; }
}
