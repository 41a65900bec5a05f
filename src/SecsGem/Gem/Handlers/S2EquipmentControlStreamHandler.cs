/*
 * Answers host stream 2 primaries. HandleAsync picks one body builder by function byte and wraps
 * that builder's body in a reply header. Configuration is read fresh from the options delegate on
 * each request. Host-defined reports, links and event enables go to the shared host dynamic state,
 * and process changes go to the runtime state. Most services are optional: when one is null, a
 * builder denies the request, falls back to the variable registry, or skips that step. A malformed
 * body either throws InvalidDataException or returns the function's format-error acknowledge,
 * depending on the function.
 */
using System.Globalization;
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Gem.Definitions;
using BRAVANIA.SecsGem.Gem.Models;
using BRAVANIA.SecsGem.Gem.Services;
using BRAVANIA.SecsGem.Gem.Standards;
using BRAVANIA.SecsGem.Secs2;

namespace BRAVANIA.SecsGem.Gem.Handlers;

/// <summary>
/// Serves stream 2 equipment control: equipment constants (F13, F15, F29), date and time (F17,
/// F31), trace initialize (F23, acknowledged only), reports, event links and event enables (F33,
/// F35, F37, kept in the host dynamic state), host commands (F41) and spooling (F43). Changes to
/// the equipment (F15, F41) are allowed only in OnlineRemote.
/// </summary>
public sealed class S2EquipmentControlStreamHandler : ISecsStreamHandler
{
    /// <summary>
    /// 16-character GEM time, e.g. 2024-03-05 14:07:09.12 gives "2024030514070912".
    /// </summary>
    private const string TimeFormat = "yyyyMMddHHmmssff";

    /// <summary>
    /// Built-in collection events the host commands raise (see SecsGemModelRepository).
    /// </summary>
    private const uint ProcessProgramSelectedEventId = 5100;
    /// <summary>
    /// START publishes 5123, STOP publishes 5124 and ABORT publishes 5125, each only after the
    /// process state has changed.
    /// </summary>
    private const uint ProcessStartedEventId = 5123;
    private const uint ProcessCompletedEventId = 5124;
    private const uint ProcessAbortedEventId = 5125;

    /// <summary>
    /// Called on every request, so each reply reflects the current configuration; F43 also changes
    /// the returned object and saves it.
    /// </summary>
    private readonly Func<SecsGemOptions> _loadOptions;
    private readonly ISecsGemVariableRegistry _variableRegistry;
    /// <summary>
    /// Holds the process state and the loaded program that F41 reads and changes.
    /// </summary>
    private readonly SecsGemRuntimeState _runtimeState;
    /// <summary>
    /// When null, the control mode is not checked and the host may always change the equipment (see
    /// CanHostChangeEquipment).
    /// </summary>
    private readonly SecsGemSessionState? _sessionState;
    /// <summary>
    /// Required by F33, F35 and F37; without it, F33 and F35 answer their format-error acknowledge
    /// and F37 answers denied.
    /// </summary>
    private readonly SecsGemHostDynamicState? _hostDynamicState;
    private readonly ISecsGemSpoolService? _spoolService;
    /// <summary>
    /// When null, F35 and F37 accept any CEID and RPTID, F37 with an empty list enables nothing,
    /// and F33 checks VIDs against the variable registry instead.
    /// </summary>
    private readonly ISecsGemModelRepository? _modelRepository;
    /// <summary>
    /// Needed to store constants (F15) and spooling options (F43); without it those requests are
    /// refused.
    /// </summary>
    private readonly ISecsGemSettings? _settingsService;
    private readonly IProcessProgramStore? _processProgramStore;
    /// <summary>
    /// When null, host commands still change state but raise no collection event.
    /// </summary>
    private readonly ISecsGemEventReportPublisher? _eventReportPublisher;

    public S2EquipmentControlStreamHandler(
        Func<SecsGemOptions> loadOptions,
        ISecsGemVariableRegistry variableRegistry,
        SecsGemRuntimeState runtimeState,
        SecsGemSessionState? sessionState = null,
        SecsGemHostDynamicState? hostDynamicState = null,
        ISecsGemSpoolService? spoolService = null,
        ISecsGemModelRepository? modelRepository = null,
        ISecsGemSettings? settingsService = null,
        IProcessProgramStore? processProgramStore = null,
        ISecsGemEventReportPublisher? eventReportPublisher = null)
    {
        _loadOptions = loadOptions;
        _variableRegistry = variableRegistry;
        _runtimeState = runtimeState;
        _sessionState = sessionState;
        _hostDynamicState = hostDynamicState;
        _spoolService = spoolService;
        _modelRepository = modelRepository;
        _settingsService = settingsService;
        _processProgramStore = processProgramStore;
        _eventReportPublisher = eventReportPublisher;
    }

    public byte Stream => 2;

    /// <summary>
    /// Any other function in stream 2 is left to another handler; HandleAsync throws if it is
    /// called with one.
    /// </summary>
    public bool CanHandle(byte stream, byte function)
        => stream == Stream && function is 13 or 15 or 17 or 23 or 29 or 31 or 33 or 35 or 37 or 41 or 43;

    public async Task<HsmsFrame?> HandleAsync(HsmsFrame request, CancellationToken cancellationToken)
    {
        SecsItem? body = request.Body;
        // Only F41 awaits; the other builders are synchronous. When a builder throws, the
        // exception leaves this method and no reply is built.
        SecsItem reply = request.Header.Function switch
        {
            13 => CreateS2F14Body(body),
            15 => CreateS2F16Body(body),
            17 => SecsItem.Ascii(DateTime.Now.ToString(TimeFormat, CultureInfo.InvariantCulture)),
            23 => CreateS2F24Body(body),
            29 => CreateS2F30Body(body),
            31 => CreateS2F32Body(body),
            33 => CreateS2F34Body(body),
            35 => CreateS2F36Body(body),
            37 => CreateS2F38Body(body),
            41 => await CreateS2F42BodyAsync(body, cancellationToken).ConfigureAwait(false),
            43 => CreateS2F44Body(body),
            _ => throw new InvalidDataException($"不支持的 S2F{request.Header.Function}。")
        };

        SecsHeader header = request.Header;
        // The reply keeps the device id and system bytes so the host can match the transaction,
        // uses function + 1 (S2F41 is answered S2F42) and clears the wait bit.
        return new HsmsFrame(SecsHeader.Data(header.DeviceId, header.Stream, (byte)(header.Function + 1), false, header.SystemBytes), reply);
    }

    /// <summary>
    /// An empty request means all constants; an unknown ECID answers an empty list in its place.
    /// </summary>
    private SecsItem CreateS2F14Body(SecsItem? body)
    {
        List<SecsGemEquipmentConstantDefinition> constants = _loadOptions().EquipmentConstants;
        // For a request L[2] { 1, 99 } where only ECID 1 is configured, the reply is L[2] { value
        // of 1, L[0] }; a blank CurrentValue falls back to DefaultValue.
        return SecsItem.List(ReadIds(body, constants.Select(constant => constant.EcId))
            .Select(ecid => constants.FirstOrDefault(constant => constant.EcId == ecid) is { } constant
                ? SecsGemVariableValueConverter.ToSecsItem(constant.Type, string.IsNullOrWhiteSpace(constant.CurrentValue) ? constant.DefaultValue : constant.CurrentValue)
                : SecsItem.List())
            .ToArray());
    }

    /// <summary>
    /// All pairs are checked before any is stored: an unknown ECID gives EAC 2, a value of the
    /// wrong type or outside the constant's range EAC 3.
    /// </summary>
    private SecsItem CreateS2F16Body(SecsItem? body)
    {
        // A non-list body throws rather than returning an EAC; an empty list is accepted and
        // nothing is stored.
        if (body is not { IsList: true })
        {
            throw new InvalidDataException("S2F15 Body 必须是 L[n] { L[2] { ECID, ECV } }。");
        }

        // Refusal for control mode or a missing settings service comes before any pair is read, so
        // a malformed pair is not reported in that case.
        if (!CanHostChangeEquipment() || _settingsService is null)
        {
            return SecsItem.Binary(GemStandard.EquipmentConstantAck.Denied);
        }

        List<SecsGemEquipmentConstantDefinition> constants = _loadOptions().EquipmentConstants;
        // Holds each value as the text the converter produced for the constant's type; that text
        // is what gets stored.
        var pending = new List<(uint EcId, string Value)>();
        foreach (SecsItem pair in body.Items)
        {
            if (pair is not { IsList: true, Items.Count: 2 })
            {
                throw new InvalidDataException("S2F15 元素必须是 L[2] { ECID, ECV }。");
            }

            // ReadId throws on an ECID that is not an integer, so that case leaves as an exception
            // rather than as EAC 2.
            uint ecid = ReadId(pair.Items[0]);
            SecsGemEquipmentConstantDefinition? constant = constants.FirstOrDefault(item => item.EcId == ecid);
            if (constant is null)
            {
                return SecsItem.Binary(GemStandard.EquipmentConstantAck.UnknownEcid);
            }

            if (!TryReadConstantValue(constant, pair.Items[1], out string value))
            {
                return SecsItem.Binary(GemStandard.EquipmentConstantAck.InvalidValue);
            }

            pending.Add((ecid, value));
        }

        // The result of each update is not checked, so the reply depends only on the validation
        // above.
        foreach ((uint ecid, string value) in pending)
        {
            _settingsService.TryUpdateEquipmentConstantCurrentValue(ecid, value);
        }

        return SecsItem.Binary(GemStandard.EquipmentConstantAck.Accepted);
    }

    /// <summary>
    /// L[5] { TRID, DSPER "hhmmss", TOTSMP, REPGSZ, L[n] { SVID } }: the period and the SVIDs are
    /// checked and the request acknowledged; no sampling is started.
    /// </summary>
    private SecsItem CreateS2F24Body(SecsItem? body)
    {
        // Format checks: exactly five items, the fifth a list and DSPER in ASCII; TOTSMP and
        // REPGSZ are not inspected.
        if (body is not { IsList: true, Items.Count: 5 } || !body.Items[4].IsList || body.Items[1].DataType != SecsDataType.Ascii)
        {
            return SecsItem.Binary(GemStandard.TraceInitializeAck.InvalidFormat);
        }

        // DSPER "000010" parses as 10 seconds; "000000" is zero and is rejected, as is text that
        // fits neither layout.
        if (!TimeSpan.TryParseExact(ReadText(body.Items[1]), ["hhmmss", "hhmmssff"], CultureInfo.InvariantCulture, out TimeSpan period) || period <= TimeSpan.Zero)
        {
            return SecsItem.Binary(GemStandard.TraceInitializeAck.InvalidPeriod);
        }

        // An empty SVID list satisfies All and is accepted; ReadId throws on an SVID that is not
        // an integer.
        return body.Items[4].Items.Select(ReadId).All(svid => _variableRegistry.TryGetStatusVariable(svid, out _))
            ? SecsItem.Binary(GemStandard.TraceInitializeAck.Accepted)
            : SecsItem.Binary(GemStandard.TraceInitializeAck.UnknownSvid);
    }

    /// <summary>
    /// Each entry is L[6] { ECID, ECNAME, ECMIN, ECMAX, ECDEF, UNITS }; limits and default are sent
    /// in the constant's type, blank ones as empty ASCII.
    /// </summary>
    private SecsItem CreateS2F30Body(SecsItem? body)
    {
        List<SecsGemEquipmentConstantDefinition> constants = _loadOptions().EquipmentConstants;
        return SecsItem.List(ReadIds(body, constants.Select(constant => constant.EcId)).Select(ecid =>
        {
            // An unknown ECID is not skipped: it gets an entry built from a new definition that
            // holds only the id and type A.
            SecsGemEquipmentConstantDefinition constant = constants.FirstOrDefault(item => item.EcId == ecid)
                ?? new SecsGemEquipmentConstantDefinition { EcId = ecid, Type = "A" };
            return SecsItem.List(
                SecsItem.U4(ecid),
                SecsItem.Ascii(constant.Name),
                TypedOrEmpty(constant.Type, constant.MinimumValue),
                TypedOrEmpty(constant.Type, constant.MaximumValue),
                TypedOrEmpty(constant.Type, constant.DefaultValue),
                SecsItem.Ascii(constant.Units));
        }).ToArray());
    }

    /// <summary>
    /// Only the time format is checked (12 or 16 characters); the system clock is not set.
    /// </summary>
    private static SecsItem CreateS2F32Body(SecsItem? body)
    {
        // Accepts "240305140709" (12 characters) or "2024030514070912" (16 characters); an absent
        // or non-ASCII body is denied.
        bool valid = body is { DataType: SecsDataType.Ascii }
            && DateTime.TryParseExact(ReadText(body), ["yyMMddHHmmss", TimeFormat], CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
        return SecsItem.Binary(valid ? GemStandard.TimeAck.Accepted : GemStandard.TimeAck.Denied);
    }

    /// <summary>
    /// L[2] { DATAID, L[a] { L[2] { RPTID, L[b] { VID } } } }: a = 0 deletes all host reports and
    /// links, b = 0 deletes that report. All entries are checked before any is applied.
    /// </summary>
    private SecsItem CreateS2F34Body(SecsItem? body)
    {
        // A missing host dynamic state is answered with the same format error as a bad body.
        if (body is not { IsList: true, Items.Count: 2 } || !body.Items[1].IsList || _hostDynamicState is null)
        {
            return SecsItem.Binary(GemStandard.DefineReportAck.InvalidFormat);
        }

        var reports = new List<(uint RptId, uint[] Vids)>();
        foreach (SecsItem entry in body.Items[1].Items)
        {
            if (entry is not { IsList: true, Items.Count: 2 } || !entry.Items[1].IsList)
            {
                return SecsItem.Binary(GemStandard.DefineReportAck.InvalidFormat);
            }

            uint rptId = ReadId(entry.Items[0]);
            uint[] vids = entry.Items[1].Items.Select(ReadId).ToArray();
            // Only an existing RPTID sent with a non-empty VID list is refused; an empty list
            // passes, so the deletion can go through.
            if (vids.Length > 0 && _hostDynamicState.GetReports().Any(report => report.RptId == rptId))
            {
                return SecsItem.Binary(GemStandard.DefineReportAck.RptIdAlreadyDefined);
            }

            // IsKnownVariable asks the model repository when there is one, and the status variable
            // registry otherwise.
            if (!vids.All(IsKnownVariable))
            {
                return SecsItem.Binary(GemStandard.DefineReportAck.UnknownVid);
            }

            reports.Add((rptId, vids));
        }

        // With at least one entry present, existing reports not named in the request are left
        // alone.
        if (reports.Count == 0)
        {
            _hostDynamicState.ClearReports();
        }

        // Each staged report goes to DefineReport with its VID array, which is empty for a
        // deletion.
        foreach ((uint rptId, uint[] vids) in reports)
        {
            _hostDynamicState.DefineReport(rptId, vids);
        }

        return SecsItem.Binary(GemStandard.DefineReportAck.Accepted);
    }

    /// <summary>
    /// L[2] { DATAID, L[a] { L[2] { CEID, L[b] { RPTID } } } }: the host's links replace the
    /// configured ones; b = 0 leaves the event with no reports.
    /// </summary>
    private SecsItem CreateS2F36Body(SecsItem? body)
    {
        if (body is not { IsList: true, Items.Count: 2 } || !body.Items[1].IsList || _hostDynamicState is null)
        {
            return SecsItem.Binary(GemStandard.LinkReportAck.InvalidFormat);
        }

        var links = new List<(uint CeId, uint[] RptIds)>();
        foreach (SecsItem entry in body.Items[1].Items)
        {
            if (entry is not { IsList: true, Items.Count: 2 } || !entry.Items[1].IsList)
            {
                return SecsItem.Binary(GemStandard.LinkReportAck.InvalidFormat);
            }

            uint ceid = ReadId(entry.Items[0]);
            uint[] rptIds = entry.Items[1].Items.Select(ReadId).ToArray();
            // The comparison with false means a null repository skips the check, so every CEID is
            // then accepted.
            if (_modelRepository?.TryGetCollectionEvent(ceid, out _, _hostDynamicState) == false)
            {
                return SecsItem.Binary(GemStandard.LinkReportAck.UnknownCeid);
            }

            // The same null rule applies to RPTIDs; an empty RPTID list has nothing to check and
            // passes.
            if (rptIds.Any(rptId => _modelRepository?.TryGetReport(rptId, out _, _hostDynamicState) == false))
            {
                return SecsItem.Binary(GemStandard.LinkReportAck.UnknownRptid);
            }

            links.Add((ceid, rptIds));
        }

        // Nothing is linked until every entry has passed, so one bad CEID or RPTID leaves the
        // existing links unchanged.
        foreach ((uint ceid, uint[] rptIds) in links)
        {
            _hostDynamicState.LinkEventReports(ceid, rptIds);
        }

        return SecsItem.Binary(GemStandard.LinkReportAck.Accepted);
    }

    /// <summary>
    /// L[2] { CEED, L[n] { CEID } }: n = 0 means every collection event.
    /// </summary>
    private SecsItem CreateS2F38Body(SecsItem? body)
    {
        if (body is not { IsList: true, Items.Count: 2 } || !body.Items[1].IsList || _hostDynamicState is null)
        {
            return SecsItem.Binary(GemStandard.EnableEventAck.Denied);
        }

        // CEED is read through the BOOLEAN converter; any result other than exactly "true"
        // disables.
        bool enabled = SecsGemVariableValueConverter.ToText("BOOLEAN", body.Items[0]) == "true";
        // For an empty CEID list the ids come from the repository's collection events as seen with
        // the host state; without a repository that list is empty and nothing changes.
        uint[] ceids = ReadIds(body.Items[1], _modelRepository?.GetCollectionEvents(_hostDynamicState).Select(item => item.CeId) ?? []);
        // All CEIDs are checked first, so an unknown one leaves every enable flag as it was.
        if (ceids.Any(ceid => _modelRepository?.TryGetCollectionEvent(ceid, out _, _hostDynamicState) == false))
        {
            return SecsItem.Binary(GemStandard.EnableEventAck.UnknownCeid);
        }

        _hostDynamicState.SetEventEnabled(ceids, enabled);
        return SecsItem.Binary(GemStandard.EnableEventAck.Accepted);
    }

    /// <summary>
    /// L[2] { RCMD, L[n] { L[2] { CPNAME, CPVAL } } }. PP-SELECT (PPID) loads a stored process
    /// program; START, STOP and ABORT move the process state. Each raises its built-in collection
    /// event before the reply.
    /// </summary>
    private async Task<SecsItem> CreateS2F42BodyAsync(SecsItem? body, CancellationToken cancellationToken)
    {
        if (body is not { IsList: true, Items.Count: 2 } || !body.Items[1].IsList)
        {
            throw new InvalidDataException("S2F41 Body 必须是 L[2] { RCMD, L[n] { L[2] { CPNAME, CPVAL } } }。");
        }

        // The command is trimmed and upper-cased, so " start " matches START; parameter names are
        // trimmed and compared without regard to case.
        string command = ReadText(body.Items[0]).Trim().ToUpperInvariant();
        var parameters = new Dictionary<string, SecsItem>(StringComparer.OrdinalIgnoreCase);
        foreach (SecsItem parameter in body.Items[1].Items)
        {
            if (parameter is not { IsList: true, Items.Count: 2 })
            {
                throw new InvalidDataException("S2F41 参数必须是 L[2] { CPNAME, CPVAL }。");
            }

            // When a CPNAME is repeated, the last value sent is kept.
            parameters[ReadText(parameter.Items[0]).Trim()] = parameter.Items[1];
        }

        // Each known command maps to its allowed parameter names; null marks an unknown command.
        string[]? parameterNames = command switch
        {
            "PP-SELECT" => ["PPID"],
            "START" or "STOP" or "ABORT" => [],
            _ => null
        };
        // The command and its parameter names are checked before the control mode, so an unknown
        // command gets that answer even when the equipment is not in remote.
        if (parameterNames is null)
        {
            return HostCommandReply(GemStandard.HostCommandAck.CommandDoesNotExist);
        }

        (string, byte)[] unknownParameters = parameters.Keys
            .Where(name => !parameterNames.Contains(name, StringComparer.OrdinalIgnoreCase))
            .Select(name => (name, GemStandard.CommandParameterAck.UnknownParameterName))
            .ToArray();
        // Every unknown name is listed with its CPACK, so the host sees all of them; for example,
        // START with PPID returns PPID as unknown.
        if (unknownParameters.Length > 0)
        {
            return HostCommandReply(GemStandard.HostCommandAck.AtLeastOneParameterInvalid, unknownParameters);
        }

        if (!CanHostChangeEquipment())
        {
            return HostCommandReply(GemStandard.HostCommandAck.CannotPerformNow);
        }

        return command == "PP-SELECT"
            ? await SelectProcessProgramAsync(parameters, cancellationToken).ConfigureAwait(false)
            : await MoveProcessAsync(command, cancellationToken).ConfigureAwait(false);
    }

    private async Task<SecsItem> SelectProcessProgramAsync(Dictionary<string, SecsItem> parameters, CancellationToken cancellationToken)
    {
        // A missing PPID, or one that is not ASCII, gives CPACK illegal format.
        if (!parameters.TryGetValue("PPID", out SecsItem? value) || value.DataType != SecsDataType.Ascii)
        {
            return HostCommandReply(GemStandard.HostCommandAck.AtLeastOneParameterInvalid, ("PPID", GemStandard.CommandParameterAck.IllegalFormat));
        }

        // Without a store any PPID is taken; with one, only a program the store holds.
        string ppid = ReadText(value).Trim();
        // A blank PPID is rejected before the store is asked.
        if (ppid.Length == 0
            || (_processProgramStore is not null && await _processProgramStore.FindAsync(ppid, cancellationToken).ConfigureAwait(false) is null))
        {
            return HostCommandReply(GemStandard.HostCommandAck.AtLeastOneParameterInvalid, ("PPID", GemStandard.CommandParameterAck.IllegalParameterValue));
        }

        // Selection is refused while a program is executing, so the loaded program id does not
        // change during a run.
        if (_runtimeState.ProcessState == GemProcessState.Executing)
        {
            return HostCommandReply(GemStandard.HostCommandAck.CannotPerformNow);
        }

        // The event is raised only after the new program id has been stored.
        _runtimeState.SetLoadedProcessProgram(ppid);
        await PublishAsync(ProcessProgramSelectedEventId, cancellationToken).ConfigureAwait(false);
        return HostCommandReply(GemStandard.HostCommandAck.Accepted);
    }

    /// <summary>
    /// START needs a selected program and an idle process; STOP and ABORT need it executing.
    /// </summary>
    private async Task<SecsItem> MoveProcessAsync(string command, CancellationToken cancellationToken)
    {
        bool executing = _runtimeState.ProcessState == GemProcessState.Executing;
        if (command == "START")
        {
            if (executing)
            {
                // START while executing answers "already in desired condition" rather than an
                // error.
                return HostCommandReply(GemStandard.HostCommandAck.AlreadyInDesiredCondition);
            }

            // START cannot run while no program is selected.
            if (string.IsNullOrWhiteSpace(_runtimeState.LoadedProcessProgramId))
            {
                return HostCommandReply(GemStandard.HostCommandAck.CannotPerformNow);
            }

            _runtimeState.SetProcessState(GemProcessState.Executing, DateTime.Now);
            await PublishAsync(ProcessStartedEventId, cancellationToken).ConfigureAwait(false);
            return HostCommandReply(GemStandard.HostCommandAck.Accepted);
        }

        // STOP or ABORT when the process is not executing, for example idle or completed, answers
        // "cannot perform now".
        if (!executing)
        {
            return HostCommandReply(GemStandard.HostCommandAck.CannotPerformNow);
        }

        bool abort = command == "ABORT";
        // ABORT stores Aborted with the text "S2F41 ABORT"; STOP stores Completed with empty text.
        _runtimeState.SetProcessState(abort ? GemProcessState.Aborted : GemProcessState.Completed, DateTime.Now, abort ? "S2F41 ABORT" : string.Empty);
        await PublishAsync(abort ? ProcessAbortedEventId : ProcessCompletedEventId, cancellationToken).ConfigureAwait(false);
        return HostCommandReply(GemStandard.HostCommandAck.Accepted);
    }

    /// <summary>
    /// L[m] { L[2] { STRID, L[n] { FCNID } } } names the messages to spool; a pair the spool service
    /// cannot hold refuses the whole request. m = 0 turns spooling off. Replies L[2] { SPACK, L[0] }.
    /// </summary>
    private SecsItem CreateS2F44Body(SecsItem? body)
    {
        if (body is not { IsList: true })
        {
            return SpoolReply(GemStandard.SpoolingAck.InvalidFormat);
        }

        if (_spoolService is null || _settingsService is null)
        {
            return SpoolReply(GemStandard.SpoolingAck.Unsupported);
        }

        // The flags are rebuilt from this request alone, so a stream other than 5 or 6 that passes
        // the check is accepted but changes no option.
        bool spoolEvents = false;
        bool spoolAlarms = false;
        foreach (SecsItem entry in body.Items)
        {
            if (entry is not { IsList: true, Items.Count: 2 } || !entry.Items[1].IsList)
            {
                return SpoolReply(GemStandard.SpoolingAck.InvalidFormat);
            }

            // The checked cast throws OverflowException for a stream or function above 255.
            byte stream = checked((byte)ReadId(entry.Items[0]));
            foreach (byte function in entry.Items[1].Items.Select(item => checked((byte)ReadId(item))))
            {
                // A message with device 0 and system bytes 0 is built only to ask the spool
                // service whether this stream and function can be spooled.
                if (!_spoolService.IsSpoolable(SecsMessage.Create(0, stream, function, false, 0)))
                {
                    return SpoolReply(GemStandard.SpoolingAck.Unsupported);
                }

                spoolEvents |= stream == 6;
                spoolAlarms |= stream == 5;
            }
        }

        // The options object is changed and saved whole, so its other settings are written back as
        // they were loaded.
        SecsGemOptions options = _loadOptions();
        options.SpoolEvents = spoolEvents;
        options.SpoolAlarms = spoolAlarms;
        // Spooling is on when stream 5 or stream 6 was named; for example, S6 alone turns event
        // spooling on and alarm spooling off.
        options.SpoolingEnabled = spoolEvents || spoolAlarms;
        _settingsService.Save(options);
        return SpoolReply(GemStandard.SpoolingAck.Accepted);
    }

    /// <summary>
    /// Without session state there is no control-mode gate.
    /// </summary>
    private bool CanHostChangeEquipment()
        => _sessionState is null || _sessionState.ControlMode == GemControlMode.OnlineRemote;

    /// <summary>
    /// A repository, when present, decides alone even when it rejects; the registry is asked only
    /// when the repository is null.
    /// </summary>
    private bool IsKnownVariable(uint vid)
        => _modelRepository?.TryGetVariable(vid, out _) ?? _variableRegistry.TryGetStatusVariable(vid, out _);

    private Task PublishAsync(uint collectionEventId, CancellationToken cancellationToken)
        => _eventReportPublisher?.PublishAsync(collectionEventId, cancellationToken) ?? Task.CompletedTask;

    /// <summary>
    /// Format and overflow errors from the converter become a false result, as does a value outside
    /// the range; any other exception propagates.
    /// </summary>
    private static bool TryReadConstantValue(SecsGemEquipmentConstantDefinition constant, SecsItem item, out string value)
    {
        try
        {
            value = SecsGemVariableValueConverter.ToText(constant.Type, item);
            return SecsGemVariableValueConverter.IsWithinRange(constant.Type, value, constant.MinimumValue, constant.MaximumValue);
        }
        catch (Exception exception) when (exception is FormatException or OverflowException)
        {
            value = string.Empty;
            return false;
        }
    }

    /// <summary>
    /// Blank limits or defaults become empty ASCII rather than typed items.
    /// </summary>
    private static SecsItem TypedOrEmpty(string type, string value)
        => string.IsNullOrWhiteSpace(value) ? SecsItem.Ascii(string.Empty) : SecsGemVariableValueConverter.ToSecsItem(type, value);

    /// <summary>
    /// Builds L[2] { HCACK, L[n] { L[2] { CPNAME, CPACK } } }; with no parameters the inner list is
    /// empty.
    /// </summary>
    private static SecsItem HostCommandReply(byte hcack, params (string Name, byte Ack)[] parameters)
        => SecsItem.List(
            SecsItem.Binary(hcack),
            SecsItem.List(parameters.Select(parameter => SecsItem.List(SecsItem.Ascii(parameter.Name), SecsItem.Binary(parameter.Ack))).ToArray()));

    private static SecsItem SpoolReply(byte spack) => SecsItem.List(SecsItem.Binary(spack), SecsItem.List());

    /// <summary>
    /// An absent body, a non-list or an empty list means all ids.
    /// </summary>
    private static uint[] ReadIds(SecsItem? body, IEnumerable<uint> allIds)
        => body is { IsList: true, Items.Count: > 0 } ? body.Items.Select(ReadId).ToArray() : allIds.ToArray();

    /// <summary>
    /// Any single integer item; a list, text or a negative value throws and is answered S9F7.
    /// </summary>
    private static uint ReadId(SecsItem item)
        => uint.Parse(SecsGemVariableValueConverter.ToText(item.DataType.ToString(), item), NumberStyles.Integer, CultureInfo.InvariantCulture);

    /// <summary>
    /// Used for RCMD, CPNAME, PPID, DSPER and the time text.
    /// </summary>
    private static string ReadText(SecsItem item) => SecsGemVariableValueConverter.ToText("A", item);
}
