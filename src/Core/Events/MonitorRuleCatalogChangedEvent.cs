/*
 * Announces that the monitor rule catalog was replaced at runtime, carrying who sent it and how
 * many rules the new catalog holds.
 */
namespace BRAVANIA.Core.Events;

/// <summary>
/// 监控规则目录在运行时已更换（配置重载/保存后的热生效）。
/// 单向：规则提供者 → UI 与引擎均单向订阅本事件，数据始终只有一份。
/// </summary>
public sealed class MonitorRuleCatalogChangedEvent : ISDMEvent
{
    public Guid EventId { get; } = Guid.NewGuid();
    /// <summary>
    /// Set once at construction, in local time with its offset.
    /// </summary>
    public DateTimeOffset Timestamp { get; } = DateTimeOffset.Now;
    public string Source { get; }
    public int RuleCount { get; }

    public MonitorRuleCatalogChangedEvent(string source, int ruleCount)
    {
        Source = source;
        RuleCount = ruleCount;
    }
}
