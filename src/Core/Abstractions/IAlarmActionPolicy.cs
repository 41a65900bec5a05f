/*
 * Contract that maps one alarm to a decision carrying an action and a reason.
 */
using BRAVANIA.Core.Models;

namespace BRAVANIA.Core.Abstractions;

public interface IAlarmActionPolicy
{
    AlarmActionDecision Resolve(Alarm alarm);
}
