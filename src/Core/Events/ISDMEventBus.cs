namespace BRAVANIA.Core.Events;

/// <summary>
/// 核心层定义的事件总线抽象：发布/订阅契约 + ISDMEvent 标记接口。
/// 具体实现在 Infrastructure 层。
/// </summary>
public interface ISDMEventBus
{
    /// <summary>
    /// 同步发布事件。
    /// </summary>
    void Publish<TEvent>(TEvent @event) where TEvent : ISDMEvent;

    /// <summary>
    /// 异步发布事件。
    /// </summary>
    Task PublishAsync<TEvent>(TEvent @event, CancellationToken ct = default)
        where TEvent : ISDMEvent;

    /// <summary>
    /// 同步订阅。
    /// </summary>
    IDisposable Subscribe<TEvent>(Action<TEvent> handler) where TEvent : ISDMEvent;

    /// <summary>
    /// 异步订阅。
    /// </summary>
    IDisposable Subscribe<TEvent>(Func<TEvent, CancellationToken, Task> handler)
        where TEvent : ISDMEvent;
}

/// <summary>
/// 所有事件的标记接口。
/// </summary>
public interface ISDMEvent
{
    /// <summary>事件唯一标识。</summary>
    Guid EventId { get; }

    /// <summary>发生时间。</summary>
    DateTimeOffset Timestamp { get; }

    /// <summary>事件源。</summary>
    string Source { get; }
}
