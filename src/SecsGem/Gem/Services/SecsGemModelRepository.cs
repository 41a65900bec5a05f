/*
 * Builds the GEM model views that the host sees: variables, equipment constants, reports,
 * collection events and alarms. It merges definitions loaded from the settings service with fixed
 * built-in entries, and where given, host-defined dynamic state and live runtime state. Every
 * query reloads the settings and rebuilds its list, so results always reflect the current
 * settings. Each Try method runs the matching Get method and scans it for one id. Runtime-backed
 * variables and the built-in reports and events share the 2000–2018 variable ids, so those tables
 * must change together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Gem.Definitions;
using BRAVANIA.SecsGem.Gem.Models;

namespace BRAVANIA.SecsGem.Gem.Services;

public sealed class SecsGemModelRepository : ISecsGemModelRepository
{
    /// <summary>
    /// Sentinels returned through the out parameters of the Try methods when no id matches, so
    /// callers never get null. Success is decided by reference comparison against these instances,
    /// so a real match with the same field values still counts as found.
    /// </summary>
    private static readonly SecsGemVariableModel EmptyVariable =
        new(0, string.Empty, SecsGemVariableCategory.Status, "U4", string.Empty, SecsGemValueSource.Static, string.Empty);

    private static readonly SecsGemEquipmentConstantModel EmptyEquipmentConstant =
        new(0, string.Empty, "U4", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);

    private static readonly SecsGemReportModel EmptyReport =
        new(0, string.Empty, Array.Empty<uint>());

    private static readonly SecsGemCollectionEventModel EmptyCollectionEvent =
        new(0, string.Empty, false, 0, Array.Empty<uint>());

    private static readonly SecsGemAlarmModel EmptyAlarm =
        new(0, 0, string.Empty, string.Empty, false, false);

    private readonly ISecsGemSettings _settingsService;
    /// <summary>
    /// Optional; when null, every runtime-backed variable reads as an empty string and no alarm is
    /// reported as active.
    /// </summary>
    private readonly SecsGemRuntimeState? _runtimeState;

    public SecsGemModelRepository(ISecsGemSettings settingsService, SecsGemRuntimeState? runtimeState = null)
    {
        _settingsService = settingsService;
        _runtimeState = runtimeState;
    }

    /// <summary>
    /// Precedence comes from concatenation order plus GroupBy/First: settings status variables win
    /// over settings data variables, which win over the built-ins. For example, a settings SVID
    /// 2000 shadows the built-in runtime variable 2000, and its static value is served instead of
    /// the loaded process program id. The result is sorted by Vid.
    /// </summary>
    public IReadOnlyList<SecsGemVariableModel> GetVariables()
    {
        var staticVariables = _settingsService.LoadVariableDefinitions()
            .Select(static definition => new SecsGemVariableModel(
                definition.Svid,
                definition.Name,
                SecsGemVariableCategory.Status,
                definition.Type,
                definition.Units,
                SecsGemValueSource.Static,
                definition.Value));

        var dataVariables = _settingsService.LoadDataVariableDefinitions()
            .Select(static definition => new SecsGemVariableModel(
                definition.DvId,
                definition.Name,
                SecsGemVariableCategory.DataValue,
                definition.Type,
                definition.Units,
                SecsGemValueSource.Static,
                definition.Value));

        return staticVariables
            .Concat(dataVariables)
            .Concat(GetBuiltInVariables())
            .GroupBy(static variable => variable.Vid)
            .Select(static group => group.First())
            .OrderBy(static variable => variable.Vid)
            .ToList();
    }

    public bool TryGetVariable(uint vid, out SecsGemVariableModel variable)
    {
        // Rebuilds the whole merged list on every lookup, so the cost grows with the number of
        // definitions.
        variable = GetVariables().FirstOrDefault(item => item.Vid == vid) ?? EmptyVariable;
        return !ReferenceEquals(variable, EmptyVariable);
    }

    public IReadOnlyList<SecsGemEquipmentConstantModel> GetEquipmentConstants()
    {
        // Unlike variables, constants are not deduplicated; with duplicate Ecids,
        // TryGetEquipmentConstant returns the first one in settings order.
        return _settingsService.LoadEquipmentConstantDefinitions()
            .Select(static definition => new SecsGemEquipmentConstantModel(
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

    public IReadOnlyList<SecsGemReportModel> GetReports(SecsGemHostDynamicState? hostDynamicState = null)
    {
        // Only settings reports with ids 6000–6999 pass; other ids in settings are dropped
        // silently. Settings entries come before the built-ins, so a settings report 6100 replaces
        // the built-in ProcessProgramReport.
        var staticReports = _settingsService.LoadReportDefinitions()
            .Where(static definition => definition.RptId is >= 6000 and <= 6999)
            .Concat(GetBuiltInReports())
            .GroupBy(static definition => definition.RptId)
            .Select(static group => group.First());
        // Host-defined reports, if a dynamic state is supplied; otherwise nothing is added.
        var dynamicReports = hostDynamicState?.GetReports().AsEnumerable() ?? Array.Empty<SecsGemReportDefinition>();

        // Here Last is taken per id, so a dynamic report overrides any static report with the same
        // id. For example, a host-defined 6101 replaces both the settings and built-in 6101
        // definitions.
        return staticReports
            .Concat(dynamicReports)
            .GroupBy(static definition => definition.RptId)
            .Select(static group => group.Last())
            .OrderBy(static definition => definition.RptId)
            .Select(definition => new SecsGemReportModel(
                definition.RptId,
                definition.Name,
                ParseIds(definition.VariableIdsText).ToArray()))
            .ToList();
    }

    public bool TryGetReport(uint reportId, out SecsGemReportModel report, SecsGemHostDynamicState? hostDynamicState = null)
    {
        report = GetReports(hostDynamicState).FirstOrDefault(item => item.RptId == reportId) ?? EmptyReport;
        return !ReferenceEquals(report, EmptyReport);
    }

    public IReadOnlyList<SecsGemCollectionEventModel> GetCollectionEvents(SecsGemHostDynamicState? hostDynamicState = null)
    {
        // Settings events come before the built-ins, and First is kept per CeId, so a settings
        // CeId 5100 replaces the built-in ProcessProgramSelected. The order follows the settings
        // and then the built-ins, with no sorting.
        return _settingsService.LoadEventDefinitions()
            .Concat(GetBuiltInEvents())
            .GroupBy(static definition => definition.CeId)
            .Select(static group => group.First())
            .Select(definition =>
            {
                // A dynamic event link from the host wins whenever one exists. Otherwise
                // LinkedReportIdsText is parsed, falling back to the single RptId when the text is
                // blank. Zero is filtered, so an event with RptId 0 and no link text yields "0",
                // which leaves an empty list.
                var linkedReportIds = hostDynamicState?.TryGetEventLink(definition.CeId, out var dynamicLinks) == true
                    ? dynamicLinks
                    : ParseIds(string.IsNullOrWhiteSpace(definition.LinkedReportIdsText)
                        ? definition.RptId.ToString(CultureInfo.InvariantCulture)
                        : definition.LinkedReportIdsText).Where(static reportId => reportId != 0).ToArray();

                // A host-set enable flag overrides the configured one only when the dynamic state
                // reports one for this CeId.
                var enabled = hostDynamicState?.TryGetEventEnabled(definition.CeId, out var dynamicEnabled) == true
                    ? dynamicEnabled
                    : definition.Enabled;

                return new SecsGemCollectionEventModel(
                    definition.CeId,
                    definition.Name,
                    enabled,
                    definition.DataId,
                    linkedReportIds.ToArray());
            })
            .ToList();
    }

    public bool TryGetCollectionEvent(uint collectionEventId, out SecsGemCollectionEventModel collectionEvent, SecsGemHostDynamicState? hostDynamicState = null)
    {
        collectionEvent = GetCollectionEvents(hostDynamicState).FirstOrDefault(item => item.CeId == collectionEventId) ?? EmptyCollectionEvent;
        return !ReferenceEquals(collectionEvent, EmptyCollectionEvent);
    }

    public IReadOnlyList<SecsGemAlarmModel> GetAlarms(SecsGemHostDynamicState? hostDynamicState = null)
    {
        // Alarms are not deduplicated, and no built-in alarms are added. The second model argument
        // is always 128, whatever the definition holds. An alarm is active only when the runtime
        // state exists and its ActiveAlarms contains the AlId.
        return _settingsService.LoadAlarmDefinitions()
            .Select(definition =>
            {
                var enabled = hostDynamicState?.TryGetAlarmEnabled(definition.AlId, out var dynamicEnabled) == true
                    ? dynamicEnabled
                    : definition.Enabled;

                return new SecsGemAlarmModel(
                    definition.AlId,
                    128,
                    definition.Name,
                    definition.AlarmText,
                    enabled,
                    _runtimeState?.ActiveAlarms.Contains(definition.AlId) == true);
            })
            .ToList();
    }

    public bool TryGetAlarm(uint alarmId, out SecsGemAlarmModel alarm, SecsGemHostDynamicState? hostDynamicState = null)
    {
        alarm = GetAlarms(hostDynamicState).FirstOrDefault(item => item.AlId == alarmId) ?? EmptyAlarm;
        return !ReferenceEquals(alarm, EmptyAlarm);
    }

    public SecsGemItemValue GetVariableValue(SecsGemVariableModel variable)
    {
        // Both Static and any source other than RuntimeProvider use the stored StaticValue, in the
        // variable's declared type.
        if (variable.Source != SecsGemValueSource.RuntimeProvider)
        {
            return new SecsGemItemValue(variable.Type, variable.StaticValue);
        }

        return new SecsGemItemValue(variable.Type, GetRuntimeValue(variable.Vid));
    }

    /// <summary>
    /// Returns the live runtime field for one built-in Vid as text, in the "A" type that the
    /// built-in variables declare.
    /// </summary>
    private string GetRuntimeValue(uint vid)
    {
        if (_runtimeState == null)
        {
            return string.Empty;
        }

        // These cases must stay in step with GetBuiltInVariables. A runtime Vid without a
        // case here reports an empty string.
        return vid switch
        {
            2000 => _runtimeState.LoadedProcessProgramId,
            2001 => _runtimeState.LoadPortId,
            2002 => _runtimeState.CarrierId,
            2003 => _runtimeState.CarrierSlotMap,
            2004 => _runtimeState.CarrierActionState,
            2005 => _runtimeState.LastCarrierAction,
            2006 => _runtimeState.MaterialId,
            2007 => _runtimeState.MaterialState,
            2008 => _runtimeState.MaterialLocation,
            2009 => _runtimeState.LastMaterialTrackingSource,
            2010 => FormatGemTime(_runtimeState.LastMaterialTrackingTime),
            2011 => _runtimeState.ProcessState.ToString(),
            2012 => FormatGemTime(_runtimeState.LastProcessStartTime),
            2013 => FormatGemTime(_runtimeState.LastProcessEndTime),
            2014 => _runtimeState.LastProcessAbortReason,
            2015 => _runtimeState.ControlJobId,
            2016 => _runtimeState.ControlJobState,
            2017 => _runtimeState.ProcessJobId,
            2018 => _runtimeState.ProcessJobState,
            _ => string.Empty
        };
    }

    /// <summary>
    /// All built-ins are status variables of type "A" with no units, served from runtime state.
    /// GetVariables lists them last, so any settings variable with the same Vid hides them.
    /// </summary>
    private static IReadOnlyList<SecsGemVariableModel> GetBuiltInVariables()
    {
        return new[]
        {
            CreateRuntimeVariable(2000, "LoadedProcessProgramId"),
            CreateRuntimeVariable(2001, "LoadPortId"),
            CreateRuntimeVariable(2002, "CarrierId"),
            CreateRuntimeVariable(2003, "CarrierSlotMap"),
            CreateRuntimeVariable(2004, "CarrierActionState"),
            CreateRuntimeVariable(2005, "LastCarrierAction"),
            CreateRuntimeVariable(2006, "MaterialId"),
            CreateRuntimeVariable(2007, "MaterialState"),
            CreateRuntimeVariable(2008, "MaterialLocation"),
            CreateRuntimeVariable(2009, "MaterialTrackingSource"),
            CreateRuntimeVariable(2010, "MaterialTrackingTime"),
            CreateRuntimeVariable(2011, "ProcessState"),
            CreateRuntimeVariable(2012, "ProcessStartTime"),
            CreateRuntimeVariable(2013, "ProcessEndTime"),
            CreateRuntimeVariable(2014, "ProcessAbortReason"),
            CreateRuntimeVariable(2015, "ControlJobId"),
            CreateRuntimeVariable(2016, "ControlJobState"),
            CreateRuntimeVariable(2017, "ProcessJobId"),
            CreateRuntimeVariable(2018, "ProcessJobState")
        };
    }

    /// <summary>
    /// Formats as a four-digit year through seconds followed by two digits of hundredths, 16
    /// characters in all, using invariant digits. A null time gives an empty string.
    /// </summary>
    private static string FormatGemTime(DateTime? time)
    {
        return time?.ToString("yyyyMMddHHmmssff", CultureInfo.InvariantCulture) ?? string.Empty;
    }

    /// <summary>
    /// The static value is empty because GetVariableValue never reads it for RuntimeProvider
    /// variables.
    /// </summary>
    private static SecsGemVariableModel CreateRuntimeVariable(uint vid, string name)
    {
        return new SecsGemVariableModel(
            vid,
            name,
            SecsGemVariableCategory.Status,
            "A",
            string.Empty,
            SecsGemValueSource.RuntimeProvider,
            string.Empty);
    }

    /// <summary>
    /// Built-in report ids fall inside the 6000–6999 range that GetReports accepts from settings.
    /// Their variable lists name only runtime Vids from GetBuiltInVariables, so a settings report
    /// can override them by id.
    /// </summary>
    private static IReadOnlyList<SecsGemReportDefinition> GetBuiltInReports()
    {
        return new[]
        {
            new SecsGemReportDefinition
            {
                // Ids are given as text and go through ParseIds like configured reports, so the
                // separators must be ones ParseIds splits on.
                RptId = 6100,
                Name = "ProcessProgramReport",
                VariableIdsText = "2000"
            },
            new SecsGemReportDefinition
            {
                RptId = 6101,
                Name = "CarrierActionReport",
                VariableIdsText = "2001,2002,2003,2004,2005"
            },
            new SecsGemReportDefinition
            {
                RptId = 6102,
                Name = "MaterialTrackingReport",
                VariableIdsText = "2001,2002,2006,2007,2008,2009,2010"
            },
            new SecsGemReportDefinition
            {
                RptId = 6103,
                Name = "ProcessExecutionReport",
                VariableIdsText = "2000,2011,2012,2013,2014,2015,2016,2017,2018"
            }
        };
    }

    /// <summary>
    /// Each built-in event links through its RptId to one built-in report: 5100–5101 to 6100,
    /// 5110–5111 to 6101, 5120–5122 to 6102 and 5123–5125 to 6103. No LinkedReportIdsText is set,
    /// so GetCollectionEvents falls back to RptId for them.
    /// </summary>
    private static IReadOnlyList<SecsGemEventDefinition> GetBuiltInEvents()
    {
        return new[]
        {
            new SecsGemEventDefinition
            {
                // DataId is 1 for every built-in event.
                CeId = 5100,
                Name = "ProcessProgramSelected",
                DataId = 1,
                RptId = 6100
            },
            new SecsGemEventDefinition
            {
                CeId = 5101,
                Name = "ProcessProgramUnselected",
                DataId = 1,
                RptId = 6100
            },
            new SecsGemEventDefinition
            {
                CeId = 5110,
                Name = "CarrierMapped",
                DataId = 1,
                RptId = 6101
            },
            new SecsGemEventDefinition
            {
                CeId = 5111,
                Name = "CarrierCancelled",
                DataId = 1,
                RptId = 6101
            },
            new SecsGemEventDefinition
            {
                CeId = 5120,
                Name = "MaterialRead",
                DataId = 1,
                RptId = 6102
            },
            new SecsGemEventDefinition
            {
                CeId = 5121,
                Name = "MaterialWritten",
                DataId = 1,
                RptId = 6102
            },
            new SecsGemEventDefinition
            {
                CeId = 5122,
                Name = "MaterialEvent",
                DataId = 1,
                RptId = 6102
            },
            new SecsGemEventDefinition
            {
                CeId = 5123,
                Name = "ProcessStarted",
                DataId = 1,
                RptId = 6103
            },
            new SecsGemEventDefinition
            {
                CeId = 5124,
                Name = "ProcessCompleted",
                DataId = 1,
                RptId = 6103
            },
            new SecsGemEventDefinition
            {
                CeId = 5125,
                Name = "ProcessAborted",
                DataId = 1,
                RptId = 6103
            }
        };
    }

    /// <summary>
    /// Splits on commas, semicolons, spaces, tabs and line breaks, trims the tokens and drops empty
    /// ones. Tokens that are not valid unsigned 32-bit integers are skipped silently. For example,
    /// "2001, 2002;x;-5" yields 2001 and 2002, and null yields nothing. The result is lazy and is
    /// evaluated each time it is enumerated.
    /// </summary>
    private static IEnumerable<uint> ParseIds(string? text)
    {
        return (text ?? string.Empty)
            .Split(new[] { ',', ';', '\r', '\n', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(static token => uint.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) ? id : (uint?)null)
            .Where(static id => id.HasValue)
            .Select(static id => id!.Value);
    }
}
