/*
 * Builds GEM model lists from settings definitions, fixed built-in entries and, when one is
 * passed, a host dynamic state. The model lists are variables, equipment constants, reports,
 * collection events and alarms. The host state can override event links, enable flags and whole
 * report definitions. Nothing is cached: each Get call reloads settings, and each TryGet call runs
 * the matching Get and scans the result, returning a shared fallback record on a miss. Built-in
 * variables 2000–2018 take their values from the optional runtime state through GetVariableValue,
 * and the runtime state also decides which alarms are active.
 */
using System.Globalization;
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Gem.Definitions;
using BRAVANIA.SecsGem.Gem.Models;

namespace BRAVANIA.SecsGem.Gem.Services;

public sealed class SecsGemModelCatalog : ISecsGemModelCatalog
{
    /// <summary>
    /// Fallback records for failed lookups; a lookup that returns one of them returns false, also
    /// for id 0.
    /// </summary>
    private static readonly SecsGemVariableModel EmptyVariable = new(0u, string.Empty, SecsGemVariableCategory.Status, "U4", string.Empty, SecsGemValueSource.Static, string.Empty);
    private static readonly SecsGemEquipmentConstantModel EmptyEquipmentConstant = new(0u, string.Empty, "U4", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
    private static readonly SecsGemReportModel EmptyReport = new(0u, string.Empty, []);
    private static readonly SecsGemCollectionEventModel EmptyCollectionEvent = new(0u, string.Empty, false, 0u, []);
    private static readonly SecsGemAlarmModel EmptyAlarm = new(0u, 0, string.Empty, string.Empty, false, false);

    private readonly ISecsGemSettings _settingsService;
    /// <summary>
    /// Optional. When null, every runtime variable value is an empty string and every alarm reads
    /// as inactive.
    /// </summary>
    private readonly SecsGemRuntimeState? _runtimeState;

    public SecsGemModelCatalog(ISecsGemSettings settingsService, SecsGemRuntimeState? runtimeState = null)
    {
        _settingsService = settingsService;
        _runtimeState = runtimeState;
    }

    /// <summary>
    /// Combines status variables, data variables and built-in runtime variables into one list
    /// sorted by id, with at most one entry per id.
    /// </summary>
    public IReadOnlyList<SecsGemVariableModel> GetVariables()
    {
        // Each settings variable gets a Static source with its configured Value as the static
        // text, so only the built-ins are read live.
        IEnumerable<SecsGemVariableModel> statusVariables = _settingsService.LoadVariableDefinitions()
            .Select(definition => new SecsGemVariableModel(
                definition.Svid,
                definition.Name,
                SecsGemVariableCategory.Status,
                definition.Type,
                definition.Units,
                SecsGemValueSource.Static,
                definition.Value));

        // Data variables are keyed by DvId in the same id space as status variables, so a DvId
        // equal to an Svid collides with it.
        IEnumerable<SecsGemVariableModel> dataVariables = _settingsService.LoadDataVariableDefinitions()
            .Select(definition => new SecsGemVariableModel(
                definition.DvId,
                definition.Name,
                SecsGemVariableCategory.DataValue,
                definition.Type,
                definition.Units,
                SecsGemValueSource.Static,
                definition.Value));

        // GroupBy keeps groups in first-seen order and First takes the earliest element, so the
        // Concat order decides precedence: status, then data, then built-in. For example, a
        // configured variable with id 2000 hides the runtime LoadedProcessProgramId and returns
        // its static value instead.
        return statusVariables
            .Concat(dataVariables)
            .Concat(GetBuiltInVariables())
            .GroupBy(variable => variable.Vid)
            .Select(group => group.First())
            .OrderBy(variable => variable.Vid)
            .ToList();
    }

    /// <summary>
    /// Rebuilds the whole variable list on each call, so every lookup reloads settings.
    /// </summary>
    public bool TryGetVariable(uint vid, out SecsGemVariableModel variable)
    {
        variable = GetVariables().FirstOrDefault(item => item.Vid == vid) ?? EmptyVariable;
        // The result is false exactly when the fallback was returned.
        return !ReferenceEquals(variable, EmptyVariable);
    }

    /// <summary>
    /// Equipment constants come only from settings, in settings order, with no sorting or
    /// de-duplication. If two constants share an ECID, both stay in the list and
    /// TryGetEquipmentConstant finds the first one.
    /// </summary>
    public IReadOnlyList<SecsGemEquipmentConstantModel> GetEquipmentConstants()
    {
        return _settingsService.LoadEquipmentConstantDefinitions()
            .Select(definition => new SecsGemEquipmentConstantModel(
                definition.EcId,
                definition.Name,
                definition.Type,
                definition.Units,
                definition.DefaultValue,
                definition.CurrentValue,
                definition.MinimumValue,
                definition.MaximumValue))
            .ToList();
    }

    public bool TryGetEquipmentConstant(uint ecid, out SecsGemEquipmentConstantModel equipmentConstant)
    {
        equipmentConstant = GetEquipmentConstants().FirstOrDefault(item => item.Ecid == ecid) ?? EmptyEquipmentConstant;
        return !ReferenceEquals(equipmentConstant, EmptyEquipmentConstant);
    }

    /// <summary>
    /// Merges reports in two stages with opposite precedence. In the first stage, a settings report
    /// beats a built-in report with the same id. In the second stage, host reports are appended and
    /// Last wins, so a host report replaces any settings or built-in report with its id. For
    /// example, if settings and host both define 6100, the host's variable list is used.
    /// </summary>
    public IReadOnlyList<SecsGemReportModel> GetReports(SecsGemHostDynamicState? hostDynamicState = null)
    {
        IEnumerable<SecsGemReportDefinition> definitions = _settingsService.LoadReportDefinitions()
            .Where(definition => definition.RptId is >= 6000u and <= 6999u)
            .Concat(GetBuiltInReports())
            .GroupBy(definition => definition.RptId)
            .Select(group => group.First());

        // Without a host state an empty list is appended, so the second grouping only sorts the
        // reports and builds the models.
        return definitions
            .Concat(hostDynamicState?.GetReports() ?? [])
            .GroupBy(definition => definition.RptId)
            .Select(group => group.Last())
            .OrderBy(definition => definition.RptId)
            .Select(definition => new SecsGemReportModel(
                definition.RptId,
                definition.Name,
                ParseIds(definition.VariableIdsText).ToArray()))
            .ToList();
    }

    /// <summary>
    /// Passes the host state through, so a lookup sees the same overrides as GetReports.
    /// </summary>
    public bool TryGetReport(uint reportId, out SecsGemReportModel report, SecsGemHostDynamicState? hostDynamicState = null)
    {
        report = GetReports(hostDynamicState).FirstOrDefault(item => item.RptId == reportId) ?? EmptyReport;
        return !ReferenceEquals(report, EmptyReport);
    }

    /// <summary>
    /// A settings event beats a built-in event with the same CeId. Unlike variables and reports,
    /// the result is not sorted by id; it keeps first-seen order, with settings events before
    /// built-ins.
    /// </summary>
    public IReadOnlyList<SecsGemCollectionEventModel> GetCollectionEvents(SecsGemHostDynamicState? hostDynamicState = null)
    {
        return _settingsService.LoadEventDefinitions()
            .Concat(GetBuiltInEvents())
            .GroupBy(definition => definition.CeId)
            .Select(group => group.First())
            .Select(definition =>
            {
                // When TryGetEventLink returns true, the host's list is used as given, and zero
                // ids are not removed from it. Otherwise LinkedReportIdsText is parsed, falling
                // back to the single RptId when that text is blank, and zero ids are dropped. For
                // example, built-in 5100 with RptId 6100 links to [6100], while an event with
                // RptId 0 and no link text links to nothing.
                IReadOnlyList<uint> reportIds = hostDynamicState?.TryGetEventLink(definition.CeId, out IReadOnlyList<uint> linkedReportIds) == true
                    ? linkedReportIds
                    : ParseIds(string.IsNullOrWhiteSpace(definition.LinkedReportIdsText)
                        ? definition.RptId.ToString(CultureInfo.InvariantCulture)
                        : definition.LinkedReportIdsText)
                        .Where(reportId => reportId != 0)
                        .ToArray();

                // A null host state makes the comparison with true fail, so the definition's own
                // Enabled flag is used.
                bool enabled = hostDynamicState?.TryGetEventEnabled(definition.CeId, out bool dynamicEnabled) == true
                    ? dynamicEnabled
                    : definition.Enabled;

                // ToArray gives the model its own array, separate from the list held by the host
                // state.
                return new SecsGemCollectionEventModel(
                    definition.CeId,
                    definition.Name,
                    enabled,
                    definition.DataId,
                    reportIds.ToArray());
            })
            .ToList();
    }

    public bool TryGetCollectionEvent(uint collectionEventId, out SecsGemCollectionEventModel collectionEvent, SecsGemHostDynamicState? hostDynamicState = null)
    {
        collectionEvent = GetCollectionEvents(hostDynamicState).FirstOrDefault(item => item.CeId == collectionEventId) ?? EmptyCollectionEvent;
        return !ReferenceEquals(collectionEvent, EmptyCollectionEvent);
    }

    /// <summary>
    /// Alarms come only from settings, unsorted and not de-duplicated, and each one is given the
    /// fixed value 128 as its second field. Enablement follows a host override when there is one.
    /// Active is true only when a runtime state exists and its ActiveAlarms contains the alarm id.
    /// </summary>
    public IReadOnlyList<SecsGemAlarmModel> GetAlarms(SecsGemHostDynamicState? hostDynamicState = null)
    {
        return _settingsService.LoadAlarmDefinitions()
            .Select(definition => new SecsGemAlarmModel(
                definition.AlId,
                128,
                definition.Name,
                definition.AlarmText,
                hostDynamicState?.TryGetAlarmEnabled(definition.AlId, out bool dynamicEnabled) == true
                    ? dynamicEnabled
                    : definition.Enabled,
                _runtimeState?.ActiveAlarms.Contains(definition.AlId) == true))
            .ToList();
    }

    public bool TryGetAlarm(uint alarmId, out SecsGemAlarmModel alarm, SecsGemHostDynamicState? hostDynamicState = null)
    {
        alarm = GetAlarms(hostDynamicState).FirstOrDefault(item => item.AlId == alarmId) ?? EmptyAlarm;
        return !ReferenceEquals(alarm, EmptyAlarm);
    }

    /// <summary>
    /// Only variables with the RuntimeProvider source, which here are the built-ins, are read live;
    /// every other variable returns its configured static text. Both branches keep the model's
    /// declared type, so built-in values carry type "A".
    /// </summary>
    public SecsGemItemValue GetVariableValue(SecsGemVariableModel variable)
    {
        return variable.Source == SecsGemValueSource.RuntimeProvider
            ? new SecsGemItemValue(variable.Type, GetRuntimeValue(variable.Vid))
            : new SecsGemItemValue(variable.Type, variable.StaticValue);
    }

    private string GetRuntimeValue(uint vid)
    {
        if (_runtimeState == null)
        {
            return string.Empty;
        }

        // Ids match GetBuiltInVariables. Adding a built-in variable needs a case here too,
        // or it reads as empty.
        return vid switch
        {
            2000u => _runtimeState.LoadedProcessProgramId,
            2001u => _runtimeState.LoadPortId,
            2002u => _runtimeState.CarrierId,
            2003u => _runtimeState.CarrierSlotMap,
            2004u => _runtimeState.CarrierActionState,
            2005u => _runtimeState.LastCarrierAction,
            2006u => _runtimeState.MaterialId,
            2007u => _runtimeState.MaterialState,
            2008u => _runtimeState.MaterialLocation,
            2009u => _runtimeState.LastMaterialTrackingSource,
            2010u => FormatGemTime(_runtimeState.LastMaterialTrackingTime),
            2011u => _runtimeState.ProcessState.ToString(),
            2012u => FormatGemTime(_runtimeState.LastProcessStartTime),
            2013u => FormatGemTime(_runtimeState.LastProcessEndTime),
            2014u => _runtimeState.LastProcessAbortReason,
            2015u => _runtimeState.ControlJobId,
            2016u => _runtimeState.ControlJobState,
            2017u => _runtimeState.ProcessJobId,
            2018u => _runtimeState.ProcessJobState,
            _ => string.Empty,
        };
    }

    /// <summary>
    /// Lists the fixed runtime-backed variables 2000–2018. Each is a Status variable of type "A"
    /// with empty units and empty static text. A new list is built on every call.
    /// </summary>
    private static IReadOnlyList<SecsGemVariableModel> GetBuiltInVariables()
    {
        return
        [
            CreateRuntimeVariable(2000u, "LoadedProcessProgramId"),
            CreateRuntimeVariable(2001u, "LoadPortId"),
            CreateRuntimeVariable(2002u, "CarrierId"),
            CreateRuntimeVariable(2003u, "CarrierSlotMap"),
            CreateRuntimeVariable(2004u, "CarrierActionState"),
            CreateRuntimeVariable(2005u, "LastCarrierAction"),
            CreateRuntimeVariable(2006u, "MaterialId"),
            CreateRuntimeVariable(2007u, "MaterialState"),
            CreateRuntimeVariable(2008u, "MaterialLocation"),
            CreateRuntimeVariable(2009u, "MaterialTrackingSource"),
            CreateRuntimeVariable(2010u, "MaterialTrackingTime"),
            CreateRuntimeVariable(2011u, "ProcessState"),
            CreateRuntimeVariable(2012u, "ProcessStartTime"),
            CreateRuntimeVariable(2013u, "ProcessEndTime"),
            CreateRuntimeVariable(2014u, "ProcessAbortReason"),
            CreateRuntimeVariable(2015u, "ControlJobId"),
            CreateRuntimeVariable(2016u, "ControlJobState"),
            CreateRuntimeVariable(2017u, "ProcessJobId"),
            CreateRuntimeVariable(2018u, "ProcessJobState"),
        ];
    }

    /// <summary>
    /// Produces year, month, day, hour, minute and second followed by two digits of hundredths, 16
    /// digits in all, using the invariant culture. The DateTime is formatted as stored, with no
    /// time-zone conversion. A null time gives an empty string.
    /// </summary>
    private static string FormatGemTime(DateTime? time)
    {
        return time?.ToString("yyyyMMddHHmmssff", CultureInfo.InvariantCulture) ?? string.Empty;
    }

    private static SecsGemVariableModel CreateRuntimeVariable(uint vid, string name)
    {
        return new SecsGemVariableModel(vid, name, SecsGemVariableCategory.Status, "A", string.Empty, SecsGemValueSource.RuntimeProvider, string.Empty);
    }

    /// <summary>
    /// Defines four built-in reports, 6100–6103, each grouping runtime variables. A settings report
    /// with the same id replaces a built-in one, and the variable id text goes through ParseIds
    /// like configured text.
    /// </summary>
    private static IReadOnlyList<SecsGemReportDefinition> GetBuiltInReports()
    {
        return
        [
            new()
            {
                RptId = 6100u,
                Name = "ProcessProgramReport",
                VariableIdsText = "2000"
            },
            new()
            {
                RptId = 6101u,
                Name = "CarrierActionReport",
                VariableIdsText = "2001,2002,2003,2004,2005"
            },
            new()
            {
                RptId = 6102u,
                Name = "MaterialTrackingReport",
                VariableIdsText = "2001,2002,2006,2007,2008,2009,2010"
            },
            new()
            {
                RptId = 6103u,
                Name = "ProcessExecutionReport",
                VariableIdsText = "2000,2011,2012,2013,2014,2015,2016,2017,2018"
            },
        ];
    }

    /// <summary>
    /// Defines ten built-in events, each with DataId 1, linked to a built-in report only through
    /// RptId. GetCollectionEvents uses that RptId when LinkedReportIdsText is blank, unless the
    /// host links the event itself.
    /// </summary>
    private static IReadOnlyList<SecsGemEventDefinition> GetBuiltInEvents()
    {
        return
        [
            new()
            {
                CeId = 5100u,
                Name = "ProcessProgramSelected",
                DataId = 1u,
                RptId = 6100u
            },
            new()
            {
                CeId = 5101u,
                Name = "ProcessProgramUnselected",
                DataId = 1u,
                RptId = 6100u
            },
            new()
            {
                CeId = 5110u,
                Name = "CarrierMapped",
                DataId = 1u,
                RptId = 6101u
            },
            new()
            {
                CeId = 5111u,
                Name = "CarrierCancelled",
                DataId = 1u,
                RptId = 6101u
            },
            new()
            {
                CeId = 5120u,
                Name = "MaterialRead",
                DataId = 1u,
                RptId = 6102u
            },
            new()
            {
                CeId = 5121u,
                Name = "MaterialWritten",
                DataId = 1u,
                RptId = 6102u
            },
            new()
            {
                CeId = 5122u,
                Name = "MaterialEvent",
                DataId = 1u,
                RptId = 6102u
            },
            new()
            {
                CeId = 5123u,
                Name = "ProcessStarted",
                DataId = 1u,
                RptId = 6103u
            },
            new()
            {
                CeId = 5124u,
                Name = "ProcessCompleted",
                DataId = 1u,
                RptId = 6103u
            },
            new()
            {
                CeId = 5125u,
                Name = "ProcessAborted",
                DataId = 1u,
                RptId = 6103u
            },
        ];
    }

    /// <summary>
    /// Splits on commas, semicolons, spaces, tabs and line breaks, trims each token and drops empty
    /// ones. Only tokens that parse as uint are kept, so words, negatives and values above
    /// uint.MaxValue are skipped, while zero is kept. For example, "6100; x,-1 6101" yields 6100
    /// and 6101, and null yields nothing. The result is lazy, so callers materialize it with
    /// ToArray.
    /// </summary>
    private static IEnumerable<uint> ParseIds(string? text)
    {
        return (text ?? string.Empty)
            .Split([',', ';', '\r', '\n', ' ', '\t'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(token => uint.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out uint id) ? id : (uint?)null)
            .Where(id => id.HasValue)
            .Select(id => id!.Value);
    }
}
