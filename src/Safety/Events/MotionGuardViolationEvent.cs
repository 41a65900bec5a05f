/*
 * Event carrying why a motion command was refused, which axis it concerned and optional extra
 * context values.
 */
using System;
using System.Collections.Generic;
using BRAVANIA.Core.Events;

namespace BRAVANIA.Safety.Events;

/// <summary>
/// Published when the motion path is refused before command output.
/// </summary>
public sealed class MotionGuardViolationEvent : ISDMEvent
{
    /// <summary>
    /// Each instance gets a new id and the local creation time.
    /// </summary>
    public Guid EventId { get; } = Guid.NewGuid();
    public DateTimeOffset Timestamp { get; } = DateTimeOffset.Now;

    public string Source { get; }
    public string ViolationKind { get; }
    public int AxisIndex { get; }
    public string Reason { get; }
    public IReadOnlyDictionary<string, object?> Context { get; }

    public MotionGuardViolationEvent(
        string source,
        string violationKind,
        int axisIndex,
        string reason,
        IReadOnlyDictionary<string, object?>? context = null)
    {
        Source = source;
        ViolationKind = violationKind;
        AxisIndex = axisIndex;
        Reason = reason;
        // A null context becomes an empty dictionary, so readers can enumerate Context without a
        // null check.
        Context = context ?? new Dictionary<string, object?>();
    }
}
