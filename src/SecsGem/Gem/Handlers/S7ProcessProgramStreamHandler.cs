/*
 * Answers SECS-II Stream 7 process program requests: upload inquire and send, plain and formatted
 * requests, delete, directory, and verify. HandleAsync picks a builder by function number, and
 * Reply wraps the resulting body in a secondary message. Write operations are gated on the session
 * control mode and on an injected store, and they answer with a single-byte ack. Without a store,
 * reads fall back to a built-in sample catalog and writes are denied. S7F1 records an announced
 * length in the host dynamic state, which a later S7F3 for the same PPID checks against its body.
 * Formatted uploads are stored as JSON object text and turned back into name/value lists for
 * S7F25.
 */
using System.Buffers.Binary;
using System.IO;
using System.Text;
using System.Text.Json;
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Gem.Definitions;
using BRAVANIA.SecsGem.Gem.Models;
using BRAVANIA.SecsGem.Hsms;
using BRAVANIA.SecsGem.Secs2;

namespace BRAVANIA.SecsGem.Gem.Handlers;

/// <summary>
/// Stream 7 制程程序回调。
/// </summary>
public sealed class S7ProcessProgramStreamHandler : ISecsStreamHandler, ISecsGemSessionCallbackTarget
{
    private const byte ProcessProgramAckAccepted = 0;
    private const byte ProcessProgramAckDenied = 1;
    private const byte ProcessProgramAckStorageError = 3;
    private const byte ProcessProgramAckInvalidPpid = 4;
    private const byte ProcessProgramAckInvalidBody = 5;

    /// <summary>
    /// Fallback catalog, used only when no store was injected; it feeds the directory replies and
    /// the lookups for S7F5, S7F25 and S7F27. Keys compare case-insensitively, so "demo_recipe"
    /// finds this entry. Its body is not JSON, so S7F27 answers 5 for it and S7F25 lets the
    /// JsonException from parsing propagate.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> SampleProcessPrograms =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["DEMO_RECIPE"] = "NAME=DEMO_RECIPE;VERSION=1;MODE=SIMULATION"
        };

    /// <summary>
    /// A null session state lets writes through in any control mode; see CanModifyProcessPrograms.
    /// </summary>
    private readonly SecsGemSessionState? _sessionState;
    /// <summary>
    /// When null, S7F1 records nothing and S7F3 skips its length comparison.
    /// </summary>
    private readonly SecsGemHostDynamicState? _hostDynamicState;
    /// <summary>
    /// When null, every write request is answered with ack 1 and reads use SampleProcessPrograms.
    /// </summary>
    private readonly IProcessProgramStore? _processProgramStore;
    /// <summary>
    /// Assigned only through AttachSessionCallbacks; until then the success diagnostics are
    /// skipped.
    /// </summary>
    private Action<SecsGemDiagnosticLevel, SecsGemDiagnosticDirection, string, string>? _raiseDiagnostic;

    /// <summary>
    /// 初始化处理器。
    /// </summary>
    /// <param name="loadOptions">选项加载委托。</param>
    /// <param name="sessionState">会话状态。</param>
    /// <param name="hostDynamicState">Host 动态模型。</param>
    /// <param name="processProgramStore">制程程序存储。</param>
    public S7ProcessProgramStreamHandler(Func<SecsGemOptions> loadOptions, SecsGemSessionState? sessionState = null, SecsGemHostDynamicState? hostDynamicState = null, IProcessProgramStore? processProgramStore = null)
    {
        _sessionState = sessionState;
        _hostDynamicState = hostDynamicState;
        _processProgramStore = processProgramStore;
    }

    /// <inheritdoc/>
    public byte Stream => 7;

    /// <inheritdoc/>
    public bool CanHandle(byte stream, byte function)
        => stream == Stream
            && (function is 1 or 3 or 5 or 9 or 17 or 19 or 23 or 25 or 27);

    /// <inheritdoc/>
    public void AttachSessionCallbacks(Action<GemControlMode, string>? setControlMode, Action<SecsGemDiagnosticLevel, SecsGemDiagnosticDirection, string, string>? raiseDiagnostic, Action<SecsGemTraceRequest>? startTrace = null)
        => _raiseDiagnostic = raiseDiagnostic;

    /// <inheritdoc/>
    public async Task<HsmsFrame> HandleAsync(HsmsFrame request, CancellationToken cancellationToken)
    {
        // F9 and F19 share the directory builder. Any other function throws InvalidDataException
        // instead of replying, because CanHandle is expected to have filtered it. The F5 and F25
        // builders also throw on a bad or unknown PPID, since their replies carry data rather than
        // an ack byte.
        return request.Header.Function switch
        {
            1 => Reply(request, CreateS7F2Body(request.Body)),
            3 => Reply(request, await CreateS7F4BodyAsync(request.Body, cancellationToken).ConfigureAwait(false)),
            5 => Reply(request, await CreateS7F6BodyAsync(request.Body, cancellationToken).ConfigureAwait(false)),
            9 => Reply(request, await CreateProcessProgramDirectoryBodyAsync(cancellationToken).ConfigureAwait(false)),
            17 => Reply(request, await CreateS7F18BodyAsync(request.Body, cancellationToken).ConfigureAwait(false)),
            19 => Reply(request, await CreateProcessProgramDirectoryBodyAsync(cancellationToken).ConfigureAwait(false)),
            23 => Reply(request, await CreateS7F24BodyAsync(request.Body, cancellationToken).ConfigureAwait(false)),
            25 => Reply(request, await CreateS7F26BodyAsync(request.Body, cancellationToken).ConfigureAwait(false)),
            27 => Reply(request, await CreateS7F28BodyAsync(request.Body, cancellationToken).ConfigureAwait(false)),
            _ => throw new InvalidDataException($"不支持的 S7F{request.Header.Function}。")
        };
    }
    /// <summary>
    /// The mode check runs before parsing, so a request in the wrong mode gets 1 even if it is
    /// malformed. Ack 0 is still returned when there is no host state, but no length is recorded in
    /// that case.
    /// </summary>
    private SecsItem CreateS7F2Body(SecsItem? requestBody)
    {
        if (!CanModifyProcessPrograms())
        {
            return SecsItem.Binary([ProcessProgramAckDenied]);
        }

        // Ack is 4 for a blank PPID and 5 for a wrong shape or a zero length. A length item that
        // is not a single integer throws InvalidDataException, and that exception propagates out
        // of HandleAsync.
        if (!TryReadProcessProgramUploadInquire(requestBody, out var ppid, out var length, out var ack))
        {
            return SecsItem.Binary([ack]);
        }

        // The recorded length is consulted by CreateS7F4BodyAsync when a send arrives for this
        // PPID.
        _hostDynamicState?.RegisterPendingProcessProgramUpload(ppid, length);
        return SecsItem.Binary([ProcessProgramAckAccepted]);
    }

    private async Task<SecsItem> CreateS7F4BodyAsync(SecsItem? requestBody, CancellationToken cancellationToken)
    {
        // Unlike S7F2, this path also needs a store, because it actually saves the program.
        if (!CanModifyProcessPrograms() || _processProgramStore is null)
        {
            return SecsItem.Binary([ProcessProgramAckDenied]);
        }

        if (!TryReadProcessProgramSend(requestBody, out var ppid, out var programBody, out var ack))
        {
            return SecsItem.Binary([ack]);
        }

        // The comparison runs only when the host state reports a length recorded by S7F1. Without
        // that length, or without host state, any size is accepted. Example: if S7F1 announced 10,
        // the body {"a":1234} has 10 ASCII bytes and passes, while an 11-byte body gets ack 5.
        if (_hostDynamicState?.TryRemovePendingProcessProgramUpload(ppid, out var expectedLength) == true
            && Encoding.ASCII.GetByteCount(programBody) != expectedLength)
        {
            return SecsItem.Binary([ProcessProgramAckInvalidBody]);
        }

        // Only the exception types listed in IsRecipeStorageException become ack 3. Cancellation
        // and other failures propagate to the caller.
        try
        {
            await SaveProcessProgramDraftAsync(ppid, programBody, "SECS/GEM S7F3 upload", cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (IsRecipeStorageException(exception))
        {
            return SecsItem.Binary([ProcessProgramAckStorageError]);
        }
        // The Length reported here is the string's character count, not the announced byte length.
        _raiseDiagnostic?.Invoke(SecsGemDiagnosticLevel.Success, SecsGemDiagnosticDirection.Inbound, "收到 S7F3 配方上传", $"PPID={ppid}, Length={programBody.Length}");
        return SecsItem.Binary([ProcessProgramAckAccepted]);
    }

    /// <summary>
    /// This path has no pending-length check. The structured list is converted to JSON text before
    /// it is saved, so S7F25 can rebuild the list later.
    /// </summary>
    private async Task<SecsItem> CreateS7F24BodyAsync(SecsItem? requestBody, CancellationToken cancellationToken)
    {
        if (!CanModifyProcessPrograms() || _processProgramStore is null)
        {
            return SecsItem.Binary([ProcessProgramAckDenied]);
        }

        if (!TryReadFormattedProcessProgramSend(requestBody, out var ppid, out var programBody, out var ack))
        {
            return SecsItem.Binary([ack]);
        }

        try
        {
            await SaveProcessProgramDraftAsync(ppid, programBody, "SECS/GEM S7F23 formatted upload", cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (IsRecipeStorageException(exception))
        {
            return SecsItem.Binary([ProcessProgramAckStorageError]);
        }
        _raiseDiagnostic?.Invoke(SecsGemDiagnosticLevel.Success, SecsGemDiagnosticDirection.Inbound, "收到 S7F23 格式化配方上传", $"PPID={ppid}, Length={programBody.Length}");
        return SecsItem.Binary([ProcessProgramAckAccepted]);
    }

    /// <summary>
    /// The PPID is trimmed before the lookup and echoed trimmed, and the stored text is returned
    /// unchanged as one ASCII item. An unknown PPID throws instead of producing a reply.
    /// </summary>
    private async Task<SecsItem> CreateS7F6BodyAsync(SecsItem? requestBody, CancellationToken cancellationToken)
    {
        if (requestBody is null || requestBody.DataType != SecsDataType.Ascii)
        {
            throw new InvalidDataException("S7F5 PPID 必须是 ASCII。");
        }

        var ppid = FormatSecsValue(requestBody).Trim();
        var body = await FindProcessProgramAsync(ppid, cancellationToken).ConfigureAwait(false)
            ?? throw new InvalidDataException($"未知 PPID：{ppid}");
        return SecsItem.List(SecsItem.Ascii(ppid), SecsItem.Ascii(body.Body));
    }
    /// <summary>
    /// PPIDs are deleted in the order they arrive. The first one for which DeleteAsync returns
    /// false stops the loop with ack 1, and nothing here undoes the deletions already made.
    /// Example: for ["A","B","C"] with B missing, A is deleted, C is left alone, and the reply is
    /// 1.
    /// </summary>
    private async Task<SecsItem> CreateS7F18BodyAsync(SecsItem? requestBody, CancellationToken cancellationToken)
    {
        if (!CanModifyProcessPrograms() || _processProgramStore is null)
        {
            return SecsItem.Binary([ProcessProgramAckDenied]);
        }

        if (!TryReadProcessProgramDelete(requestBody, out var ppids, out var ack))
        {
            return SecsItem.Binary([ack]);
        }

        try
        {
            foreach (var ppid in ppids)
            {
                if (!await _processProgramStore.DeleteAsync(ppid, cancellationToken).ConfigureAwait(false))
                {
                    return SecsItem.Binary([ProcessProgramAckDenied]);
                }
            }
        }
        catch (Exception exception) when (IsRecipeStorageException(exception))
        {
            return SecsItem.Binary([ProcessProgramAckStorageError]);
        }
        _raiseDiagnostic?.Invoke(SecsGemDiagnosticLevel.Success, SecsGemDiagnosticDirection.Inbound, "收到 S7F17 配方删除", "PPID=" + string.Join(",", ppids));
        return SecsItem.Binary([ProcessProgramAckAccepted]);
    }

    /// <summary>
    /// Unlike S7F27, a blank or unknown PPID throws rather than answering with an ack. The stored
    /// JSON is then expanded back into a list of name/value pairs.
    /// </summary>
    private async Task<SecsItem> CreateS7F26BodyAsync(SecsItem? requestBody, CancellationToken cancellationToken)
    {
        if (requestBody is null || requestBody.DataType != SecsDataType.Ascii)
        {
            throw new InvalidDataException("S7F25 PPID 必须是 ASCII。");
        }

        var ppid = FormatSecsValue(requestBody).Trim();
        if (string.IsNullOrWhiteSpace(ppid))
        {
            throw new InvalidDataException($"未知 PPID：{ppid}");
        }

        var processProgram = await FindProcessProgramAsync(ppid, cancellationToken).ConfigureAwait(false)
            ?? throw new InvalidDataException($"未知 PPID：{ppid}");
        return SecsItem.List(SecsItem.Ascii(ppid), CreateFormattedProcessProgramBody(processProgram.Body));
    }

    /// <summary>
    /// Verification needs neither OnlineRemote mode nor a store; without a store it checks the
    /// sample catalog. A missing program answers 1, and a body whose JSON root is not an object or
    /// array answers 5.
    /// </summary>
    private async Task<SecsItem> CreateS7F28BodyAsync(SecsItem? requestBody, CancellationToken cancellationToken)
    {
        if (!TryReadProcessProgramId(requestBody, out var ppid, out var ack))
        {
            return SecsItem.Binary([ack]);
        }

        var processProgram = await FindProcessProgramAsync(ppid, cancellationToken).ConfigureAwait(false);
        if (processProgram is null)
        {
            return SecsItem.Binary([ProcessProgramAckDenied]);
        }

        return IsVerifiableProcessProgram(processProgram.Body)
            ? SecsItem.Binary([ProcessProgramAckAccepted])
            : SecsItem.Binary([ProcessProgramAckInvalidBody]);
    }

    /// <summary>
    /// The directory is a list of ASCII PPIDs in the order the store returns them, and no control
    /// mode check applies. An empty store yields an empty list rather than the sample keys.
    /// </summary>
    private async Task<SecsItem> CreateProcessProgramDirectoryBodyAsync(CancellationToken cancellationToken)
    {
        if (_processProgramStore is not null)
        {
            var programs = await _processProgramStore.ListAsync(cancellationToken).ConfigureAwait(false);
            return SecsItem.List(programs.Select(static processProgram => SecsItem.Ascii(processProgram.PpId)).ToArray());
        }

        return SecsItem.List(SampleProcessPrograms.Keys.Select(SecsItem.Ascii).ToArray());
    }

    /// <summary>
    /// The null-forgiving access relies on every caller having checked _processProgramStore for
    /// null first.
    /// </summary>
    private async Task SaveProcessProgramDraftAsync(string ppid, string programBody, string changeNote, CancellationToken cancellationToken)
    {
        await _processProgramStore!.SaveAsync(ppid, programBody, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// When a store exists, only the store is searched. Sample records get DateTime.MinValue as
    /// their timestamp.
    /// </summary>
    private async Task<ProcessProgramRecord?> FindProcessProgramAsync(string ppid, CancellationToken cancellationToken)
    {
        if (_processProgramStore is not null)
        {
            return await _processProgramStore.FindAsync(ppid, cancellationToken).ConfigureAwait(false);
        }

        return SampleProcessPrograms.TryGetValue(ppid, out var body)
            ? new ProcessProgramRecord(ppid, body, DateTime.MinValue)
            : null;
    }

    private bool CanModifyProcessPrograms()
    {
        // Writes are allowed only in OnlineRemote, unless there is no session state to consult.
        return _sessionState is null || _sessionState.ControlMode == GemControlMode.OnlineRemote;
    }

    private static HsmsFrame Reply(HsmsFrame request, SecsItem body)
    {
        var header = request.Header;
        // The reply keeps the device ID, stream and system bytes so the host can match it to its
        // request, and it clears the wait bit. The function is incremented, so S7F3 is answered as
        // S7F4.
        return new HsmsFrame(SecsHeader.Data(header.DeviceId, header.Stream, (byte)(header.Function + 1), false, header.SystemBytes), body);
    }

    /// <summary>
    /// Ack 5 means the item is missing or not ASCII; ack 4 means the PPID is blank after trimming.
    /// </summary>
    private static bool TryReadProcessProgramId(SecsItem? requestBody, out string ppid, out byte ack)
    {
        ppid = string.Empty;
        ack = ProcessProgramAckInvalidBody;
        if (requestBody is null || requestBody.DataType != SecsDataType.Ascii)
        {
            return false;
        }

        ppid = FormatSecsValue(requestBody).Trim();
        if (string.IsNullOrWhiteSpace(ppid))
        {
            ack = ProcessProgramAckInvalidPpid;
            return false;
        }

        ack = ProcessProgramAckAccepted;
        return true;
    }

    /// <summary>
    /// The request must have the shape L[2]{A:PPID, integer length}. The length passes through
    /// ReadSingleId, so it must be exactly one U1, U2, U4, I1, I2 or I4 value. For example, U4
    /// bytes 00 00 04 00 give 1024. A zero length is rejected with 5.
    /// </summary>
    private static bool TryReadProcessProgramUploadInquire(SecsItem? requestBody, out string ppid, out uint length, out byte ack)
    {
        ppid = string.Empty;
        length = 0;
        ack = ProcessProgramAckInvalidBody;
        if (requestBody is null || !requestBody.IsList || requestBody.Items.Count != 2
            || requestBody.Items[0].DataType != SecsDataType.Ascii)
        {
            return false;
        }

        ppid = FormatSecsValue(requestBody.Items[0]).Trim();
        if (string.IsNullOrWhiteSpace(ppid))
        {
            ack = ProcessProgramAckInvalidPpid;
            return false;
        }

        // A non-integer, multi-valued or list item throws here; the exception is not turned into
        // an ack.
        length = ReadSingleId(requestBody.Items[1]);

        if (length == 0)
        {
            ack = ProcessProgramAckInvalidBody;
            return false;
        }

        ack = ProcessProgramAckAccepted;
        return true;
    }

    /// <summary>
    /// The request must have the shape L[2]{A:PPID, A:body}. The body is not trimmed, and any JSON
    /// value parses as valid, including a bare number such as 42. S7F27 would later answer 5 for
    /// such a body because its root is neither an object nor an array.
    /// </summary>
    private static bool TryReadProcessProgramSend(SecsItem? requestBody, out string ppid, out string programBody, out byte ack)
    {
        ppid = string.Empty;
        programBody = string.Empty;
        ack = ProcessProgramAckInvalidBody;
        if (requestBody is null || !requestBody.IsList || requestBody.Items.Count != 2
            || requestBody.Items[0].DataType != SecsDataType.Ascii || requestBody.Items[1].DataType != SecsDataType.Ascii)
        {
            return false;
        }

        ppid = FormatSecsValue(requestBody.Items[0]).Trim();
        if (string.IsNullOrWhiteSpace(ppid))
        {
            ack = ProcessProgramAckInvalidPpid;
            return false;
        }

        programBody = FormatSecsValue(requestBody.Items[1]);
        if (!IsValidJson(programBody))
        {
            ack = ProcessProgramAckInvalidBody;
            return false;
        }

        ack = ProcessProgramAckAccepted;
        return true;
    }

    /// <summary>
    /// The second element must itself be a list. Conversion failures of the two listed exception
    /// types become ack 5 instead of propagating.
    /// </summary>
    private static bool TryReadFormattedProcessProgramSend(SecsItem? requestBody, out string ppid, out string programBody, out byte ack)
    {
        ppid = string.Empty;
        programBody = string.Empty;
        ack = ProcessProgramAckInvalidBody;
        if (requestBody is null || !requestBody.IsList || requestBody.Items.Count != 2
            || requestBody.Items[0].DataType != SecsDataType.Ascii || !requestBody.Items[1].IsList)
        {
            return false;
        }

        ppid = FormatSecsValue(requestBody.Items[0]).Trim();
        if (string.IsNullOrWhiteSpace(ppid))
        {
            ack = ProcessProgramAckInvalidPpid;
            return false;
        }

        try
        {
            programBody = FormatStructuredProcessProgramJson(requestBody.Items[1]);
        }
        catch (Exception exception) when (exception is InvalidDataException or ArgumentOutOfRangeException)
        {
            ack = ProcessProgramAckInvalidBody;
            return false;
        }

        ack = ProcessProgramAckAccepted;
        return true;
    }

    /// <summary>
    /// The request may be either a list of ASCII PPIDs or a single ASCII item. A non-ASCII list
    /// member turns into an empty string and so yields ack 4, not 5. Example: L[A:"R1", U4 7]
    /// becomes ["R1", ""] and is answered with 4. An empty list or a non-ASCII scalar gives 5.
    /// </summary>
    private static bool TryReadProcessProgramDelete(SecsItem? requestBody, out IReadOnlyList<string> ppids, out byte ack)
    {
        ppids = Array.Empty<string>();
        ack = ProcessProgramAckInvalidBody;
        if (requestBody is null)
        {
            return false;
        }

        var values = requestBody.IsList
            ? requestBody.Items.Select(item => item.DataType == SecsDataType.Ascii ? FormatSecsValue(item).Trim() : string.Empty).ToArray()
            : requestBody.DataType == SecsDataType.Ascii ? new[] { FormatSecsValue(requestBody).Trim() } : Array.Empty<string>();
        if (values.Length == 0)
        {
            return false;
        }

        if (values.Any(string.IsNullOrWhiteSpace))
        {
            ack = ProcessProgramAckInvalidPpid;
            return false;
        }

        ppids = values;
        ack = ProcessProgramAckAccepted;
        return true;

    }

    /// <summary>
    /// The structured F23 parameter list is turned into one JSON object with a property per
    /// parameter, in arrival order. A malformed entry throws InvalidDataException (a too short
    /// float ArgumentOutOfRangeException), which the caller turns into ack 5.
    /// </summary>
    private static string FormatStructuredProcessProgramJson(SecsItem parameters)
    {
        if (!parameters.IsList)
        {
            throw new InvalidDataException("S7F23 参数体必须是 List。");
        }

        // The writer sits in its own using block so it is disposed, which flushes its buffer,
        // before stream.ToArray runs. Reading the stream while the writer is still open could
        // return incomplete JSON.
        using var stream = new MemoryStream();
        using (var writer = new Utf8JsonWriter(stream))
        {
            writer.WriteStartObject();
            foreach (var parameter in parameters.Items)
            {
                if (!parameter.IsList || parameter.Items.Count != 2 || parameter.Items[0].DataType != SecsDataType.Ascii)
                {
                    throw new InvalidDataException("S7F23 参数必须是 L[2] { A:Name, Value }。");
                }

                // Names are trimmed, so " Temp " and "Temp" produce the same property. Example:
                // L[L[A:"Temp", U4 350], L[A:"Mode", A:"RUN"]] becomes {"Temp":350,"Mode":"RUN"}.
                var name = FormatSecsValue(parameter.Items[0]).Trim();
                if (string.IsNullOrWhiteSpace(name))
                {
                    throw new InvalidDataException("S7F23 参数名不能为空。");
                }

                writer.WritePropertyName(name);
                WriteSecsItemJsonValue(writer, parameter.Items[1]);
            }

            writer.WriteEndObject();
        }

        return Encoding.UTF8.GetString(stream.ToArray());
    }

    /// <summary>
    /// Each SECS item becomes a JSON value, and lists recurse into JSON arrays. Integer types other
    /// than U1 must hold exactly one value; signed ones keep their sign. F4 and F8 read only the
    /// first 4 or 8 bytes, and a shorter payload throws from BinaryPrimitives.
    /// </summary>
    private static void WriteSecsItemJsonValue(Utf8JsonWriter writer, SecsItem item)
    {
        switch (item.DataType)
        {
            case SecsDataType.Ascii:
                writer.WriteStringValue(FormatSecsValue(item));
                break;
            case SecsDataType.Boolean:
                // Only the first byte is read, and empty data counts as false.
                writer.WriteBooleanValue(item.Data.Span.Length > 0 && item.Data.Span[0] != 0);
                break;
            case SecsDataType.U1:
                // U1 writes only its first byte, and empty data becomes 0. The extra bytes are
                // ignored rather than rejected.
                writer.WriteNumberValue(item.Data.Span.Length > 0 ? item.Data.Span[0] : 0);
                break;
            case SecsDataType.I1:
            case SecsDataType.I2:
            case SecsDataType.I4:
                writer.WriteNumberValue(ReadSingleSignedValue(item));
                break;
            case SecsDataType.U2:
            case SecsDataType.U4:
                // U2 and U4 go through ReadSingleId, so a U2 item with 4 bytes holds two values
                // and throws.
                writer.WriteNumberValue(ReadSingleId(item));
                break;
            case SecsDataType.F4:
                writer.WriteNumberValue(BinaryPrimitives.ReadSingleBigEndian(item.Data.Span));
                break;
            case SecsDataType.F8:
                writer.WriteNumberValue(BinaryPrimitives.ReadDoubleBigEndian(item.Data.Span));
                break;
            case SecsDataType.List:
                writer.WriteStartArray();
                foreach (var childItem in item.Items)
                {
                    WriteSecsItemJsonValue(writer, childItem);
                }

                writer.WriteEndArray();
                break;
            default:
                // Any other type is written as a string. Non-empty non-ASCII data appears as
                // dash-separated hex, such as "01-FF".
                writer.WriteStringValue(FormatSecsValue(item));
                break;
        }
    }

    /// <summary>
    /// This reverses FormatStructuredProcessProgramJson. A root object becomes L[L[A:name, value],
    /// ...]; a root array is accepted only as a list of [name, value] pairs. Invalid JSON throws a
    /// JsonException that is not caught here. The round trip is not exact, because numbers are
    /// retyped by JsonElementToSecsItem.
    /// </summary>
    private static SecsItem CreateFormattedProcessProgramBody(string dataJson)
    {
        using var document = JsonDocument.Parse(dataJson);
        return document.RootElement.ValueKind switch
        {
            JsonValueKind.Object => SecsItem.List(document.RootElement.EnumerateObject().Select(property =>
                SecsItem.List(SecsItem.Ascii(property.Name), JsonElementToSecsItem(property.Value))).ToArray()),
            JsonValueKind.Array => SecsItem.List(document.RootElement.EnumerateArray().Select(JsonPairToSecsItem).ToArray()),
            _ => throw new InvalidDataException("S7F26 仅支持 JSON 对象或键值数组。")
        };
    }

    private static SecsItem JsonPairToSecsItem(JsonElement element)
    {
        // Each array element must be exactly [string, value]; anything else throws.
        if (element.ValueKind != JsonValueKind.Array || element.GetArrayLength() != 2)
        {
            throw new InvalidDataException("S7F26 键值数组元素必须是二元数组。");
        }

        var name = element[0];
        if (name.ValueKind != JsonValueKind.String)
        {
            throw new InvalidDataException("S7F26 参数名必须是字符串。");
        }

        return SecsItem.List(SecsItem.Ascii(name.GetString() ?? string.Empty), JsonElementToSecsItem(element[1]));
    }

    private static SecsItem JsonElementToSecsItem(JsonElement element)
    {
        // A number is tried as uint, then int, then double. So 350 becomes U4, -5 becomes I4, and
        // both 3.5 and 5000000000 become F8. An I2 value that was uploaded therefore comes back as
        // U4 or I4. Null becomes an empty ASCII item, and nested objects become name/value lists
        // like the root.
        return element.ValueKind switch
        {
            JsonValueKind.String => SecsItem.Ascii(element.GetString() ?? string.Empty),
            JsonValueKind.Number when element.TryGetUInt32(out var unsigned) => SecsItem.U4(unsigned),
            JsonValueKind.Number when element.TryGetInt32(out var signed) => SecsItem.I4(signed),
            JsonValueKind.Number when element.TryGetDouble(out var floating) => SecsItem.F8(floating),
            JsonValueKind.True => SecsItem.Boolean(true),
            JsonValueKind.False => SecsItem.Boolean(false),
            JsonValueKind.Object => SecsItem.List(element.EnumerateObject().Select(property =>
                SecsItem.List(SecsItem.Ascii(property.Name), JsonElementToSecsItem(property.Value))).ToArray()),
            JsonValueKind.Array => SecsItem.List(element.EnumerateArray().Select(JsonElementToSecsItem).ToArray()),
            JsonValueKind.Null => SecsItem.Ascii(string.Empty),
            _ => throw new InvalidDataException("S7F26 不支持的 JSON 值。")
        };
    }

    /// <summary>
    /// Only the root kind is checked; the contents of an object or array are not inspected. Text
    /// that fails to parse returns false instead of throwing.
    /// </summary>
    private static bool IsVerifiableProcessProgram(string dataJson)
    {
        try
        {
            using var document = JsonDocument.Parse(dataJson);
            return document.RootElement.ValueKind is JsonValueKind.Object or JsonValueKind.Array;
        }
        catch (JsonException)
        {
            return false;
        }
    }

    private static bool IsValidJson(string value)
    {
        // Blank text is rejected before parsing, so no parse is attempted for it.
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        try
        {
            using var document = JsonDocument.Parse(value);
            return true;
        }
        catch (JsonException)
        {
            return false;
        }
    }

    private static bool IsRecipeStorageException(Exception exception)
    {
        // These exceptions are mapped to ack 3. OperationCanceledException is not one of them, so
        // a cancelled save or delete still propagates.
        return exception is InvalidOperationException
            or IOException
            or UnauthorizedAccessException
            or JsonException;
    }

    private static uint ReadSingleId(SecsItem item)
    {
        // Example: U2 bytes 01 00 give [256], which is returned. U2 bytes 00 01 00 02 give two
        // values and throw.
        var values = ReadIdsFromPrimitive(item).ToArray();
        if (values.Length != 1)
        {
            throw new InvalidDataException("SVID 列表元素必须是单个数值。 ");
        }

        return values[0];
    }

    /// <summary>
    /// The signed counterpart of ReadSingleId for I1, I2 and I4: exactly one value, sign kept.
    /// </summary>
    private static int ReadSingleSignedValue(SecsItem item)
    {
        // The data length must match the type exactly. For example, I2 bytes FF FE give -2, and a
        // 4-byte I2 throws.
        var data = item.Data.Span;
        return (item.DataType, data.Length) switch
        {
            (SecsDataType.I1, 1) => (sbyte)data[0],
            (SecsDataType.I2, 2) => BinaryPrimitives.ReadInt16BigEndian(data),
            (SecsDataType.I4, 4) => BinaryPrimitives.ReadInt32BigEndian(data),
            _ => throw new InvalidDataException("SVID 列表元素必须是单个数值。 ")
        };
    }

    private static IReadOnlyList<uint> ReadIdsFromPrimitive(SecsItem item)
    {
        // Only scalar items are accepted. Integer data is read big-endian, and signed values go
        // through checked casts to uint, so a negative value such as I1 0xFF throws
        // OverflowException.
        if (item.IsList)
        {
            throw new InvalidDataException("SVID 不能嵌套 List。");
        }

        // The data is copied to an array so the readers below can slice it with AsSpan.
        var data = item.Data.ToArray();
        return item.DataType switch
        {
            SecsDataType.U1 => data.Select(value => (uint)value).ToArray(),
            SecsDataType.U2 => ReadU2Values(data),
            SecsDataType.U4 => ReadU4Values(data),
            SecsDataType.I1 => data.Select(value => checked((uint)(sbyte)value)).ToArray(),
            SecsDataType.I2 => ReadI2Values(data),
            SecsDataType.I4 => ReadI4Values(data),
            _ => throw new InvalidDataException($"不支持的 SVID 类型：{item.DataType}")
        };
    }

    private static uint[] ReadU2Values(byte[] data)
    {
        // Integer division drops any trailing partial element, so a 3-byte U2 yields one value.
        // The other readers behave the same way.
        var values = new uint[data.Length / 2];
        for (var i = 0; i < values.Length; i++)
        {
            values[i] = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(i * 2, 2));
        }

        return values;
    }

    private static uint[] ReadU4Values(byte[] data)
    {
        var values = new uint[data.Length / 4];
        for (var i = 0; i < values.Length; i++)
        {
            values[i] = BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(i * 4, 4));
        }

        return values;
    }

    private static uint[] ReadI2Values(byte[] data)
    {
        var values = new uint[data.Length / 2];
        for (var i = 0; i < values.Length; i++)
        {
            values[i] = checked((uint)BinaryPrimitives.ReadInt16BigEndian(data.AsSpan(i * 2, 2)));
        }

        return values;
    }

    private static uint[] ReadI4Values(byte[] data)
    {
        var values = new uint[data.Length / 4];
        for (var i = 0; i < values.Length; i++)
        {
            values[i] = checked((uint)BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(i * 4, 4)));
        }

        return values;
    }

    private static string FormatSecsValue(SecsItem item)
    {
        // Encoding.ASCII turns bytes above 0x7F into '?'.
        if (item.DataType == SecsDataType.Ascii)
        {
            return Encoding.ASCII.GetString(item.Data.Span);
        }

        // Non-ASCII data is shown as hex, such as "0A-1B". A list with no data of its own joins
        // its children's text with ", ". Anything else yields an empty string.
        return item.Data.Length > 0
            ? BitConverter.ToString(item.Data.ToArray())
            : item.IsList ? string.Join(", ", item.Items.Select(FormatSecsValue)) : string.Empty;
    }
}
