/*
 * Describes one alarm change as optional before and after snapshots plus an action label, which is
 * stored as empty when null.
 */
using System;

namespace BRAVANIA.Core.Models;

public sealed class AlarmChangedEventArgs : EventArgs
{
    public AlarmChangedEventArgs(Alarm? before, Alarm? after, string? action)
    {
        Before = before;
        After = after;
        Action = action ?? string.Empty;
    }

    public Alarm? Before { get; }
    public Alarm? After { get; }
    public string Action { get; }
}
