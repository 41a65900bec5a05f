/*
 * Enums for alarm state, follow-up action and audited operation kind.
 */
using System;
using BRAVANIA.Core.Enums;

namespace BRAVANIA.Core.Models;

/// <summary>
/// State values are powers of two so they can combine, e.g. Active | Acknowledged is 3, and None is
/// 0.
/// </summary>
[Flags]
public enum AlarmState
{
    None = 0,
    Active = 1,
    Acknowledged = 2,
    Suppressed = 4,
    Cleared = 8
}

public enum AlarmAction
{
    None = 0,
    Notify = 1,
    Pause = 2,
    Stop = 3,
    Fault = 4,
    EmergencyStop = 5
}

public enum AlarmAuditOperation
{
    Raise = 0,
    Clear = 1,
    Acknowledge = 2,
    Suppress = 3,
    Unsuppress = 4
}
