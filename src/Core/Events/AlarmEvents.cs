/*
 * Event types published for alarm lifecycle changes, each deriving from BRAVANIAEventBase.
 * Triggered and cleared events can be built from bare values or from an Alarm, and only the second
 * form keeps the Alarm reference. Change events wrap before/after arguments. Acknowledge and
 * suppression events carry only the code and, for suppression, the new flag.
 */
using BRAVANIA.Core.Enums;
using BRAVANIA.Core.Models;

namespace BRAVANIA.Core.Events;

/// <summary>Fired when an alarm object transitions into the active state.</summary>
public sealed class AlarmTriggeredEvent : BRAVANIAEventBase
{
    /// <summary>
    /// Built from raw values only, so Alarm stays null and subscribers cannot rely on it being set.
    /// </summary>
    public AlarmTriggeredEvent(string alarmCode, AlarmLevel level, string message)
    {
        AlarmCode = alarmCode;
        Level     = level;
        Message   = message;
    }

    public AlarmTriggeredEvent(Alarm alarm)
    {
        Alarm     = alarm;
        AlarmCode = alarm.AlarmId;
        Level     = alarm.Level;
        // A missing MessageInfo yields an empty message rather than null.
        Message   = alarm.MessageInfo?.DefaultText ?? string.Empty;
    }

    public string     AlarmCode { get; }
    public AlarmLevel Level     { get; }
    public string     Message   { get; }
    public Alarm?     Alarm     { get; }
}

/// <summary>Fired when an active alarm is cleared.</summary>
public sealed class AlarmClearedEvent : BRAVANIAEventBase
{
    /// <summary>
    /// As with the triggered event, the code-only form leaves Alarm null.
    /// </summary>
    public AlarmClearedEvent(string alarmCode) => AlarmCode = alarmCode;
    public AlarmClearedEvent(Alarm alarm)
    {
        Alarm = alarm;
        AlarmCode = alarm.AlarmId;
    }
    public string AlarmCode { get; }
    public Alarm? Alarm { get; }
}

public sealed class AlarmChangedEvent : BRAVANIAEventBase
{
    public AlarmChangedEvent(AlarmChangedEventArgs args)
    {
        Args = args;
    }

    public AlarmChangedEventArgs Args { get; }
}

/// <summary>Fired when an alarm is acknowledged.</summary>
public sealed class AlarmAcknowledgedEvent : BRAVANIAEventBase
{
    public AlarmAcknowledgedEvent(string alarmCode) => AlarmCode = alarmCode;
    public string AlarmCode { get; }
}

public sealed class AlarmSuppressedChangedEvent : BRAVANIAEventBase
{
    /// <summary>
    /// Suppressed holds the new state, so one event type covers both suppressing and unsuppressing.
    /// </summary>
    public AlarmSuppressedChangedEvent(string alarmCode, bool suppressed)
    {
        AlarmCode = alarmCode;
        Suppressed = suppressed;
    }

    public string AlarmCode { get; }
    public bool Suppressed { get; }
}
