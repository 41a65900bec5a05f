/*
 * Central alarm contract. Alarms enter through Raise with a full request and are then addressed by
 * their code string for clearing, acknowledging, suppressing, lookup and presence checks. Reads
 * cover filtered queries, the active set, and history and audit records over a time range, the
 * last two capped by maxCount.
 */
using System;
using System.Collections.Generic;
using BRAVANIA.Core.Enums;
using BRAVANIA.Core.Models;

namespace BRAVANIA.Core.Abstractions;

public interface IAlarmService
{
    Alarm Raise(AlarmRaiseRequest request);
    /// <summary>
    /// Each of the three mutators takes an optional request with operator details and reports its
    /// outcome as a bool.
    /// </summary>
    bool Clear(string alarmCode, AlarmClearRequest? request = null);
    bool Acknowledge(string alarmCode, AlarmAcknowledgeRequest? request = null);
    bool SetSuppressed(string alarmCode, bool suppressed, AlarmSuppressRequest? request = null);
    bool TryGet(string alarmCode, out Alarm? alarm);
    IReadOnlyList<Alarm> Query(AlarmQuery? query = null);
    void ClearAll();
    IReadOnlyList<Alarm> GetActiveAlarms();
    IReadOnlyList<Alarm> GetHistory(DateTime from, DateTime to, int maxCount = 1000);
    IReadOnlyList<AlarmAuditRecord> GetAudit(DateTime from, DateTime to, int maxCount = 1000);
    bool HasAlarm(AlarmLevel minLevel = AlarmLevel.Warning);
}
