using System;
using BRAVANIA.Core.Events;

namespace BRAVANIA.Safety.Events;

/// <summary>
/// Published when an emergency-stop release action clears the latch
/// while at least one persistent safety rule is still violating.
/// </summary>
public sealed class EmergencyStopReleasedWhileLatchedEvent : ISDMEvent
{
    /// <summary>
    /// A new id and a local timestamp are fixed when the event is constructed, not when it is
    /// published.
    /// </summary>
    public Guid EventId { get; } = Guid.NewGuid();
    public DateTimeOffset Timestamp { get; } = DateTimeOffset.Now;

    /// <summary>Logical source of the release action.</summary>
    public string Source { get; }

    /// <summary>Reason text.</summary>
    public string Reason { get; }

    /// <summary>
    /// Raised after the latch is cleared, so receivers learn that motion is possible while a
    /// persistent rule still reports a violation.
    /// </summary>
    public EmergencyStopReleasedWhileLatchedEvent(string source, string reason)
    {
        Source = source;
        Reason = reason;
    }
}
