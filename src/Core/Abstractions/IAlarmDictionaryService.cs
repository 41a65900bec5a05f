/*
 * Contract for looking up one alarm dictionary entry by its ID, or for listing all entries.
 */
using System.Collections.Generic;
using BRAVANIA.Core.Models;

namespace BRAVANIA.Core.Abstractions;

public interface IAlarmDictionaryService
{
    bool TryResolve(string alarmId, out AlarmDictionaryEntry? entry);
    IReadOnlyList<AlarmDictionaryEntry> GetAll();
}
