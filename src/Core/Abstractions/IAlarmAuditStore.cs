/*
 * Contract for appending alarm audit records and reading them back over a time window, with both
 * calls bounded by a count limit.
 */
using System;
using System.Collections.Generic;
using BRAVANIA.Core.Models;

namespace BRAVANIA.Core.Abstractions;

public interface IAlarmAuditStore
{
    void Append(AlarmAuditRecord record, int maxCount);
    IReadOnlyList<AlarmAuditRecord> Query(DateTime from, DateTime to, int maxCount = 1000);
}
