/*
 * Declares read-only lookup of variables, equipment constants, reports, collection events and
 * alarms. Each kind comes either as a full list or through a Try lookup by ID with an out value.
 * Only reports, collection events and alarms accept an optional host dynamic state, defaulting to
 * null; variables and constants do not. GetVariableValue turns a variable model into an item
 * value.
 */
using BRAVANIA.SecsGem.Gem.Models;

namespace BRAVANIA.SecsGem.Gem.Abstractions;

public interface ISecsGemModelRepository
{
    IReadOnlyList<SecsGemVariableModel> GetVariables();
    bool TryGetVariable(uint vid, out SecsGemVariableModel variable);
    IReadOnlyList<SecsGemEquipmentConstantModel> GetEquipmentConstants();
    bool TryGetEquipmentConstant(uint ecid, out SecsGemEquipmentConstantModel equipmentConstant);
    IReadOnlyList<SecsGemReportModel> GetReports(SecsGemHostDynamicState? hostDynamicState = null);
    bool TryGetReport(uint reportId, out SecsGemReportModel report, SecsGemHostDynamicState? hostDynamicState = null);
    IReadOnlyList<SecsGemCollectionEventModel> GetCollectionEvents(SecsGemHostDynamicState? hostDynamicState = null);
    bool TryGetCollectionEvent(uint collectionEventId, out SecsGemCollectionEventModel collectionEvent, SecsGemHostDynamicState? hostDynamicState = null);
    IReadOnlyList<SecsGemAlarmModel> GetAlarms(SecsGemHostDynamicState? hostDynamicState = null);
    bool TryGetAlarm(uint alarmId, out SecsGemAlarmModel alarm, SecsGemHostDynamicState? hostDynamicState = null);
    SecsGemItemValue GetVariableValue(SecsGemVariableModel variable);
}
