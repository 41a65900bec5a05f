/*
 * Declares persistence of GEM options, connection options and each kind of definition list. Load
 * methods return read-only lists and save methods take enumerables. Single values can also be
 * updated in place without saving whole lists.
 */
using BRAVANIA.SecsGem.Gem.Definitions;

namespace BRAVANIA.SecsGem.Gem.Abstractions;

public interface ISecsGemSettings
{
    SecsGemOptions LoadOptions();
    IReadOnlyList<SecsGemConnectionOptions> LoadConnectionOptions();
    /// <summary>
    /// Looks up one connection by ID; unlike the list overload, its result type is nullable.
    /// </summary>
    SecsGemConnectionOptions? LoadConnectionOptions(string connectionId);
    void Save(SecsGemOptions options);
    void SaveConnectionOptions(IEnumerable<SecsGemConnectionOptions> connections);
    IReadOnlyList<SecsGemEventDefinition> LoadEventDefinitions();
    IReadOnlyList<SecsGemAlarmDefinition> LoadAlarmDefinitions();
    IReadOnlyList<SecsGemVariableDefinition> LoadVariableDefinitions();
    IReadOnlyList<SecsGemReportDefinition> LoadReportDefinitions();
    IReadOnlyList<SecsGemDataVariableDefinition> LoadDataVariableDefinitions();
    IReadOnlyList<SecsGemEquipmentConstantDefinition> LoadEquipmentConstantDefinitions();
    IReadOnlyList<SecsGemBusinessEventMapping> LoadBusinessEventMappings();
    /// <summary>
    /// Updates one stored value by ID and reports through a bool whether it did; the value
    /// parameter may be null.
    /// </summary>
    bool TryUpdateEquipmentConstantCurrentValue(uint ecid, string? currentValue);
    bool TryUpdateVariableValue(uint svid, string? value);
    void SaveAlarmDefinitions(IEnumerable<SecsGemAlarmDefinition> alarms);
    void SaveReportDefinitions(IEnumerable<SecsGemReportDefinition> reports);
    void SaveEventDefinitions(IEnumerable<SecsGemEventDefinition> events);
    void SaveBusinessEventMappings(IEnumerable<SecsGemBusinessEventMapping> mappings);
    /// <summary>
    /// Three SaveDefinitions overloads exist: these four lists, the same four plus data variables
    /// and equipment constants, or only events and alarms.
    /// </summary>
    void SaveDefinitions(
        IEnumerable<SecsGemVariableDefinition> variables,
        IEnumerable<SecsGemReportDefinition> reports,
        IEnumerable<SecsGemEventDefinition> events,
        IEnumerable<SecsGemAlarmDefinition> alarms);
    void SaveDefinitions(
        IEnumerable<SecsGemVariableDefinition> variables,
        IEnumerable<SecsGemReportDefinition> reports,
        IEnumerable<SecsGemEventDefinition> events,
        IEnumerable<SecsGemAlarmDefinition> alarms,
        IEnumerable<SecsGemDataVariableDefinition> dataVariables,
        IEnumerable<SecsGemEquipmentConstantDefinition> equipmentConstants);
    void SaveDefinitions(
        IEnumerable<SecsGemEventDefinition> events,
        IEnumerable<SecsGemAlarmDefinition> alarms);
}
