/*
 * Builds SECS-II messages (S6F11 event reports, S5F1 alarm reports, S10F3 terminal messages and
 * manual messages parsed from text) and sends them over HSMS sessions. Event and alarm builders
 * look up definitions in the optional model repository and fall back to the caller's values when
 * no definition is found. Sends go through SendAsync, which requires the session to be Selected.
 * When the default session is not Selected, S6F11 and S5F1 may be queued to the spool service, and
 * the send then returns null. Manual bodies are parsed from lines: "TYPE:value" items, bare text
 * as ASCII, and "L" markers with deeper-indented children for nested lists.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Gem.Definitions;
using BRAVANIA.SecsGem.Gem.Models;
using BRAVANIA.SecsGem.Gem.Standards;
using BRAVANIA.SecsGem.Hsms;
using BRAVANIA.SecsGem.Secs2;

namespace BRAVANIA.SecsGem.Gem.Services;

/// <summary>
/// One default session serves most sends; the session manager is used only by the by-purpose and
/// by-connection sends, which target other sessions and never spool.
/// </summary>
public sealed class SecsGemMessageSender : ISecsGemMessageSender
{
    private readonly ISecsGemSession _session;
    /// <summary>
    /// Every optional dependency may be null, and a null one switches its feature off: no
    /// manager-based routing, no model lookups, no spooling, default options, or no runtime-state
    /// updates.
    /// </summary>
    private readonly ISecsGemSessionManager? _sessionManager;
    private readonly ISecsGemModelRepository? _modelRepository;
    private readonly ISecsGemSpoolService? _spoolService;
    private readonly ISecsGemSettings? _settingsService;
    private readonly SecsGemRuntimeState? _runtimeState;
    private readonly SecsGemHostDynamicState? _hostDynamicState;

    public SecsGemMessageSender(ISecsGemSession session, ISecsGemModelRepository? modelRepository = null, SecsGemRuntimeState? runtimeState = null, ISecsGemSpoolService? spoolService = null, ISecsGemSettings? settingsService = null, ISecsGemSessionManager? sessionManager = null, SecsGemHostDynamicState? hostDynamicState = null)
    {
        _session = session;
        _sessionManager = sessionManager;
        _modelRepository = modelRepository;
        _runtimeState = runtimeState;
        _spoolService = spoolService;
        _settingsService = settingsService;
        _hostDynamicState = hostDynamicState;
    }

    /// <summary>
    /// With a known CEID, reportId is used only when the event links no reports, and variablesText
    /// is ignored. Otherwise one report is built from variablesText with one value per line. A
    /// dataId of 0 means the event's configured DataId, which applies only on the repository path.
    /// </summary>
    public SecsMessage CreateEventReport(uint dataId, uint collectionEventId, uint reportId, string variablesText, bool waitBit = false)
    {
        if (_modelRepository is not null && _modelRepository.TryGetCollectionEvent(collectionEventId, out var collectionEvent, _hostDynamicState))
        {
            var reportIds = collectionEvent.LinkedRptIds.Count > 0 ? collectionEvent.LinkedRptIds : [reportId];
            if (!collectionEvent.Enabled)
                throw new InvalidOperationException($"CEID {collectionEventId} 未启用，不能发送 S6F11。");

            // Each report is rebuilt from current variable values; an unknown RPTID or VID throws,
            // so the whole message fails.
            var reportItems = reportIds.Select(CreateReportItem).ToArray();
            var actualDataId = dataId == 0 ? collectionEvent.DataId : dataId;
            return CreateMessage(6, 11, waitBit,
                SecsItem.List(
                    SecsItem.U4(actualDataId),
                    SecsItem.U4(collectionEventId),
                    SecsItem.List(reportItems)));
        }

        // Fallback path: for example, "1001=U4:5" becomes a U4 value of 5, because text up to the
        // first '=' is dropped.
        var variables = ParseVariables(variablesText);
        var report = SecsItem.List(SecsItem.U4(reportId), variables);
        var body = SecsItem.List(SecsItem.U4(dataId), SecsItem.U4(collectionEventId), SecsItem.List(report));
        return CreateMessage(6, 11, waitBit, body);
    }

    /// <summary>
    /// An unknown ALID is not checked and is sent as given. A known ALID with blank text takes the
    /// definition's text.
    /// </summary>
    public SecsMessage CreateAlarmReport(bool isSet, uint alarmId, string alarmText, bool waitBit = false)
    {
        if (_modelRepository is not null && _modelRepository.TryGetAlarm(alarmId, out var alarmDefinition))
        {
            if (!alarmDefinition.Enabled)
                throw new InvalidOperationException($"ALID {alarmId} 未启用，不能发送 S5F1。");
            alarmText = string.IsNullOrWhiteSpace(alarmText) ? alarmDefinition.Text : alarmText;
        }
        // ALCD is sent as a single binary byte.
        byte alcd = isSet ? GemStandard.Alarm.Set : GemStandard.Alarm.Clear;
        var body = SecsItem.List(SecsItem.Binary(alcd), SecsItem.U4(alarmId), SecsItem.Ascii(alarmText ?? string.Empty));
        return CreateMessage(5, 1, waitBit, body);
    }

    public SecsMessage CreateTerminalMessage(byte terminalId, string text, bool waitBit)
    {
        var body = SecsItem.List(SecsItem.U1(terminalId), SecsItem.Ascii(text ?? string.Empty));
        return CreateMessage(10, 3, waitBit, body);
    }

    public SecsMessage CreateManualMessage(byte stream, byte function, bool waitBit, string bodyText)
        => CreateMessage(stream, function, waitBit, ParseBody(bodyText));

    public Task<SecsMessage?> SendEventReportAsync(uint dataId, uint collectionEventId, uint reportId, string variablesText, bool waitAck = false, CancellationToken ct = default)
        => SendAsync(CreateEventReport(dataId, collectionEventId, reportId, variablesText, waitAck), "发送 S6F11 事件上报", ct);

    /// <summary>
    /// Runtime alarm state is updated after SendAsync returns, so it is also set when the message
    /// was spooled (null result). It is not set when the send throws.
    /// </summary>
    public async Task<SecsMessage?> SendAlarmReportAsync(bool isSet, uint alarmId, string alarmText, bool waitAck = false, CancellationToken ct = default)
    {
        var title = isSet ? "发送 S5F1 报警 SET" : "发送 S5F1 报警 CLEAR";
        var message = await SendAsync(CreateAlarmReport(isSet, alarmId, alarmText, waitAck), title, ct).ConfigureAwait(false);
        _runtimeState?.SetAlarm(alarmId, isSet);
        return message;
    }

    public Task<SecsMessage?> SendTerminalMessageAsync(byte terminalId, string text, bool waitBit, CancellationToken ct = default)
        => SendAsync(CreateTerminalMessage(terminalId, text, waitBit), "发送 S10F3 终端消息", ct);

    public Task<SecsMessage?> SendManualMessageAsync(byte stream, byte function, bool waitBit, string bodyText, CancellationToken ct = default)
        => SendAsync(CreateMessage(stream, function, waitBit, ParseBody(bodyText)), $"发送 S{stream}F{function} 手动报文", ct);

    /// <summary>
    /// The manager's error text is thrown unchanged when no suitable session is found.
    /// </summary>
    public Task<SecsMessage?> SendManualMessageByPurposeAsync(SecsGemConnectionPurpose purpose, byte stream, byte function, bool waitBit, string bodyText, CancellationToken ct = default)
    {
        if (_sessionManager is null)
            throw new InvalidOperationException("当前发送器未绑定 SECS/GEM 会话管理器，不能按连接用途发送。");
        if (!_sessionManager.TryGetSingleSessionByPurpose(purpose, out var context, out var error))
            throw new InvalidOperationException(error);
        return SendManualMessageAsync(context, stream, function, waitBit, bodyText, ct);
    }

    public Task<SecsMessage?> SendManualMessageByConnectionAsync(string connectionId, byte stream, byte function, bool waitBit, string bodyText, CancellationToken ct = default)
    {
        if (_sessionManager is null)
            throw new InvalidOperationException("当前发送器未绑定 SECS/GEM 会话管理器，不能按连接发送。");
        if (!_sessionManager.TryGetSession(connectionId, out var context))
            throw new InvalidOperationException("未找到 SECS/GEM 连接 " + connectionId + "。");
        return SendManualMessageAsync(context, stream, function, waitBit, bodyText, ct);
    }

    /// <summary>
    /// The message takes the target session's DeviceId and system bytes, not those of the default
    /// session.
    /// </summary>
    private Task<SecsMessage?> SendManualMessageAsync(ISecsGemSessionContext context, byte stream, byte function, bool waitBit, string bodyText, CancellationToken ct)
        => SendAsync(context.Session, CreateMessage(context.Session, stream, function, waitBit, ParseBody(bodyText)), $"发送 [{context.ConnectionId}] S{stream}F{function} 手动报文", ct);

    /// <summary>
    /// Options are reloaded on every call. Spooling is refused when it is disabled, the message
    /// type is excluded, there is no spool service, the service rejects the message, or TryEnqueue
    /// fails against MaxSpoolMessages.
    /// </summary>
    private bool TrySpool(SecsMessage message, string title)
    {
        var options = _settingsService?.LoadOptions() ?? new SecsGemOptions();
        if (!options.SpoolingEnabled || !IsSpoolingAllowedByOptions(message, options) || _spoolService is null || !_spoolService.IsSpoolable(message))
            return false;
        if (!_spoolService.TryEnqueue(message, title, options.MaxSpoolMessages))
            return false;
        // After a successful enqueue, the runtime state gets the new queue count and a warning
        // diagnostic is raised on the default session.
        _runtimeState?.SetSpoolingState(true, _spoolService.Count);
        _session.RaiseDiagnostic(SecsGemDiagnosticLevel.Warning, SecsGemDiagnosticDirection.Internal,
            "SECS/GEM 消息已进入 Spooling 队列",
            $"S{message.Stream}F{message.Function}, Count={_spoolService.Count}, Reason={title}");
        return true;
    }

    /// <summary>
    /// Only S6F11 and S5F1 can be spooled, each under its own option flag; every other stream and
    /// function returns false.
    /// </summary>
    private static bool IsSpoolingAllowedByOptions(SecsMessage message, SecsGemOptions options)
        => (message.Stream, message.Function) switch
        {
            (6, 11) => options.SpoolEvents,
            (5, 1) => options.SpoolAlarms,
            _ => false,
        };
    private SecsItem CreateReportItem(uint reportId)
    {
        if (_modelRepository is null || !_modelRepository.TryGetReport(reportId, out var report, _hostDynamicState))
            throw new InvalidOperationException($"未找到 RPTID：{reportId}。");

        var values = report.VidList
            .Select(CreateVariableValueItem)
            .ToArray();
        return SecsItem.List(SecsItem.U4(report.RptId), SecsItem.List(values));
    }

    /// <summary>
    /// The variable's current value is converted according to its declared type.
    /// </summary>
    private SecsItem CreateVariableValueItem(uint vid)
    {
        if (_modelRepository is null || !_modelRepository.TryGetVariable(vid, out var variable))
            throw new InvalidOperationException($"未找到 VID：{vid}。");

        var value = _modelRepository.GetVariableValue(variable);
        return SecsGemVariableValueConverter.ToSecsItem(value.Type, value.Value);
    }
    private SecsMessage CreateMessage(byte stream, byte function, bool waitBit, SecsItem body)
        => CreateMessage(_session, stream, function, waitBit, body);

    /// <summary>
    /// System bytes are drawn when the message is built, so the transaction id is fixed before
    /// sending.
    /// </summary>
    private static SecsMessage CreateMessage(ISecsGemSession session, byte stream, byte function, bool waitBit, SecsItem body)
        => SecsMessage.Create(session.DeviceId, stream, function, waitBit, session.NextSystemBytes(), body);

    /// <summary>
    /// Returns the reply for wait-bit messages, and null for no-wait or spooled sends. Diagnostics
    /// are raised only after the send completes, so a failed or cancelled send logs nothing here.
    /// </summary>
    private async Task<SecsMessage?> SendAsync(ISecsGemSession session, SecsMessage message, string title, CancellationToken ct)
    {
        if (session.State != HsmsConnectionState.Selected)
        {
            // Spooling applies only to the default session; other sessions go straight to the
            // exception.
            if (ReferenceEquals(session, _session) && TrySpool(message, title)) return null;
            throw new InvalidOperationException("HSMS 尚未 Selected，不能发送 SECS/GEM 数据消息。");
        }

        SecsMessage? reply = null;
        if (message.WaitBit)
            reply = await session.SendAndWaitReplyAsync(message, session.ReplyTimeout, ct).ConfigureAwait(false);
        else
            await session.SendAsync(message, ct).ConfigureAwait(false);

        session.RaiseDiagnostic(SecsGemDiagnosticLevel.Info, SecsGemDiagnosticDirection.Outbound, title, SecsMessageFormatter.FormatMessage("SEND", message));
        if (reply is not null)
            session.RaiseDiagnostic(SecsGemDiagnosticLevel.Info, SecsGemDiagnosticDirection.Inbound, $"收到 S{reply.Stream}F{reply.Function} ACK", SecsMessageFormatter.FormatMessage("RECV", reply));
        return reply;
    }

    private Task<SecsMessage?> SendAsync(SecsMessage message, string title, CancellationToken ct)
        => SendAsync(_session, message, title, ct);

    /// <summary>
    /// Each line keeps only the text after its first '='. For example, "VID1 = U2:7" yields "
    /// U2:7", which ParseSingleItem trims to U2 7.
    /// </summary>
    private static SecsItem ParseVariables(string? text)
        => SecsItem.List(SplitLines(text)
            .Select(line => line.Contains('=', StringComparison.Ordinal)
                ? line[(line.IndexOf('=') + 1)..]
                : line)
            .Select(ParseSingleItem)
            .ToArray());

    /// <summary>
    /// Four shapes are handled. No lines gives a null body, meaning a header-only message. One
    /// non-"L" line gives a single item. Several lines starting with a non-"L" line give a flat
    /// list with indentation ignored. A leading "L" gives an indented tree.
    /// </summary>
    private static SecsItem? ParseBody(string? text)
    {
        var bodyLines = SplitBodyLines(text).ToArray();
        if (bodyLines.Length == 0)
            return null;
        // A lone "L" line is an empty list and takes the tree form below.
        if (bodyLines.Length == 1 && !IsListMarker(bodyLines[0].Text))
            return ParseSingleItem(bodyLines[0].Text);

        // In this flat form, a later "L" line has no colon and becomes the ASCII item "L".
        if (!IsListMarker(bodyLines[0].Text))
        {
            return SecsItem.List(bodyLines
                .Select(line => ParseSingleItem(line.Text))
                .ToArray());
        }

        var index = 0;
        var item = ParseIndentedItem(bodyLines, ref index);
        // Lines left after the tree are rejected. For example, "L", " U4:1", "L" stops at index 2
        // of 3, because the second "L" is not deeper than the first.
        if (index != bodyLines.Length)
            throw new FormatException("SECS Body 缩进结构不合法。");
        return item;
    }

    private static IEnumerable<string> SplitLines(string? text)
        => SplitBodyLines(text).Select(line => line.Text);

    /// <summary>
    /// Indent counts leading whitespace characters, so a tab counts the same as one space. Blank
    /// and whitespace-only lines are skipped.
    /// </summary>
    private static IEnumerable<BodyLine> SplitBodyLines(string? text)
    {
        foreach (var raw in (text ?? string.Empty).Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries))
        {
            if (string.IsNullOrWhiteSpace(raw))
                continue;
            var indent = raw.TakeWhile(char.IsWhiteSpace).Count();
            yield return new BodyLine(indent, raw.Trim());
        }
    }

    /// <summary>
    /// Children are the following lines indented deeper than this "L", and each child consumes its
    /// own subtree. Siblings need not share an indent. For example, "L"(0), "U1:1"(1), "L"(1),
    /// "A:x"(2) gives L[U1 1, L[A x]].
    /// </summary>
    private static SecsItem ParseIndentedItem(IReadOnlyList<BodyLine> lines, ref int index)
    {
        var current = lines[index];
        if (!IsListMarker(current.Text))
        {
            index++;
            return ParseSingleItem(current.Text);
        }

        index++;
        var children = new List<SecsItem>();
        while (index < lines.Count && lines[index].Indent > current.Indent)
            children.Add(ParseIndentedItem(lines, ref index));
        return SecsItem.List(children.ToArray());
    }

    /// <summary>
    /// Matching is case-insensitive, so "l" also marks a list.
    /// </summary>
    private static bool IsListMarker(string text)
        => string.Equals(text.Trim(), "L", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The type ends at the first colon, so "A:12:30" gives ASCII "12:30". Text without a colon
    /// becomes ASCII as a whole, and the type name is case-insensitive.
    /// </summary>
    private static SecsItem ParseSingleItem(string text)
    {
        var trimmed = text.Trim();
        var colon = trimmed.IndexOf(':');
        if (colon < 0)
            return SecsItem.Ascii(trimmed);

        var type = trimmed[..colon].Trim().ToUpperInvariant();
        // The value is trimmed, so leading and trailing spaces in ASCII values are lost.
        var value = trimmed[(colon + 1)..].Trim();
        return type switch
        {
            "ASCII" or "A" => SecsItem.Ascii(value),
            "U1" => SecsItem.U1(ParseByte(value)),
            "U2" => SecsItem.U2(ParseUShort(value)),
            "U4" => SecsItem.U4(ParseUInt(value)),
            "I4" => SecsItem.I4(ParseInt(value)),
            "BIN" or "BINARY" or "B" => SecsItem.Binary(ParseBytes(value)),
            _ => throw new FormatException("不支持的 SECS Body 类型：" + type),
        };
    }

    /// <summary>
    /// These integer parsers throw FormatException on bad text and OverflowException when out of
    /// range; for example, "U1:256" overflows.
    /// </summary>
    private static byte ParseByte(string value)
        => byte.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);

    private static ushort ParseUShort(string value)
        => ushort.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);

    private static uint ParseUInt(string value)
        => uint.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);

    private static int ParseInt(string value)
        => int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);

    /// <summary>
    /// Hex pairs may be separated by '-', space or comma, so "0A-FF" gives {0x0A, 0xFF}. A "0x"
    /// prefix is not accepted, and an empty value gives an empty array.
    /// </summary>
    private static byte[] ParseBytes(string value)
        => value.Split(['-', ' ', ','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(part => byte.Parse(part, NumberStyles.HexNumber, CultureInfo.InvariantCulture))
            .ToArray();

    /// <summary>
    /// Indent is the raw leading whitespace count; Text is already trimmed.
    /// </summary>
    private readonly record struct BodyLine(int Indent, string Text);
}
