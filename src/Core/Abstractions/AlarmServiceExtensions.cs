/*
 * Helpers that turn a code, message and level into a full raise request on an alarm service. The
 * string-level variant parses the level text and passes it to the enum-level variant. That variant
 * fills in an empty category, an empty message key and a "System" source keyed by the code.
 */
using System;
using BRAVANIA.Core.Enums;
using BRAVANIA.Core.Models;

namespace BRAVANIA.Core.Abstractions;

public static class AlarmServiceExtensions
{
    /// <summary>
    /// The alarm code is used as both the alarm ID and the source key, and the result is whatever
    /// Raise returns.
    /// </summary>
    public static Alarm Trigger(this IAlarmService service, string alarmCode, string message, AlarmLevel level = AlarmLevel.Warning)
        => service.Raise(new AlarmRaiseRequest
        {
            AlarmId = alarmCode,
            Category = string.Empty,
            Level = level,
            Source = new AlarmSource("System", "System", alarmCode),
            Message = new AlarmMessage(string.Empty, message)
        });

    public static Alarm? RaiseAlarm(this IAlarmService service, string alarmCode, string message, string level = "Warning")
    {
        return service.Trigger(alarmCode, message, ParseLevel(level));
    }

    /// <summary>
    /// Matching ignores case and surrounding spaces, so " ERROR " maps to Error. Null, empty or
    /// unknown text falls back to Warning instead of failing.
    /// </summary>
    private static AlarmLevel ParseLevel(string? level)
    {
        return (level ?? string.Empty).Trim().ToLowerInvariant() switch
        {
            "info" => AlarmLevel.Info,
            "warning" => AlarmLevel.Warning,
            "error" => AlarmLevel.Error,
            "critical" => AlarmLevel.Critical,
            "fatal" => AlarmLevel.Fatal,
            _ => AlarmLevel.Warning
        };
    }
}
