/*
 * Answers SECS stream 1 requests for functions 1, 3, 5, 11, 13, 15 and 17. It first rejects any
 * frame whose device id does not match the options, which are loaded again for every request.
 * Functions 1 and 13 report model name and software revision, and 13 also marks the session as
 * communicating. Functions 3 and 11 read status variable values or names from the variable
 * registry, while 5 validates every requested write before committing any of them. Functions 15
 * and 17 go through the control state machine when one is supplied. Otherwise they go through the
 * control-mode callback given to AttachSessionCallbacks. Every reply uses the request function
 * plus one.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Gem.Definitions;
using BRAVANIA.SecsGem.Gem.Models;
using BRAVANIA.SecsGem.Gem.Services;
using BRAVANIA.SecsGem.Gem.Standards;
using BRAVANIA.SecsGem.Hsms;
using BRAVANIA.SecsGem.Secs2;

namespace BRAVANIA.SecsGem.Gem.Handlers;

/// <summary>
/// S1 设备状态与连接管理 Handler。
/// </summary>
public sealed class S1EquipmentStatusStreamHandler : ISecsStreamHandler, ISecsGemSessionCallbackTarget
{
    private readonly Func<SecsGemOptions> _loadOptions;
    private readonly ISecsGemVariableRegistry _variableRegistry;
    private readonly SecsGemErrorReplyFactory _errorReplyFactory;
    private readonly SecsGemSessionState? _sessionState;
    private readonly SecsGemControlStateMachine? _controlStateMachine;
    /// <summary>
    /// Set only by AttachSessionCallbacks. Until then it is null, and the fallback mode change in
    /// CreateControlModeReply does nothing.
    /// </summary>
    private Action<GemControlMode, string>? _setControlMode;

    /// <summary>
    /// 初始化 S1 Handler。
    /// </summary>
    public S1EquipmentStatusStreamHandler(
        ISecsGemSettings settingsService,
        ISecsGemVariableRegistry variableRegistry,
        SecsGemErrorReplyFactory errorReplyFactory,
        SecsGemSessionState? sessionState = null,
        SecsGemControlStateMachine? controlStateMachine = null)
        : this(
            settingsService.LoadOptions,
            variableRegistry,
            errorReplyFactory,
            sessionState,
            controlStateMachine)
    {
    }

    /// <summary>
    /// 初始化 S1 Handler。
    /// </summary>
    public S1EquipmentStatusStreamHandler(
        Func<SecsGemOptions> loadOptions,
        ISecsGemVariableRegistry variableRegistry,
        SecsGemErrorReplyFactory errorReplyFactory,
        SecsGemSessionState? sessionState = null,
        SecsGemControlStateMachine? controlStateMachine = null)
    {
        _loadOptions = loadOptions;
        _variableRegistry = variableRegistry;
        _errorReplyFactory = errorReplyFactory;
        _sessionState = sessionState;
        _controlStateMachine = controlStateMachine;
    }

    /// <inheritdoc />
    public byte Stream => 1;

    /// <inheritdoc />
    public bool CanHandle(byte stream, byte function)
    {
        return stream == Stream && function is 1 or 3 or 5 or 11 or 13 or 15 or 17;
    }

    /// <inheritdoc />
    public void AttachSessionCallbacks(
        Action<GemControlMode, string> setControlMode,
        Action<SecsGemDiagnosticLevel, SecsGemDiagnosticDirection, string, string> raiseDiagnostic,
        Action<SecsGemTraceRequest>? startTrace = null)
    {
        // Only the control-mode callback is kept; the diagnostic and trace callbacks are ignored.
        _setControlMode = setControlMode;
    }

    /// <inheritdoc />
    public Task<HsmsFrame> HandleAsync(HsmsFrame request, CancellationToken cancellationToken)
    {
        SecsGemOptions options = _loadOptions();
        if (request.Header.DeviceId != options.DeviceId)
        {
            // A device id mismatch gets the factory's error reply, and the body is never parsed.
            return Task.FromResult(_errorReplyFactory.UnrecognizedDeviceId(request.Header));
        }

        SecsItem body = request.Header.Function switch
        {
            1 => SecsItem.List(
                SecsItem.Ascii(options.Mdln),
                SecsItem.Ascii(options.SoftRev)),
            3 => CreateS1F4Body(request.Body),
            5 => CreateS1F6Body(request.Body),
            11 => CreateS1F12Body(request.Body),
            13 => CreateEstablishCommunicationBody(options),
            15 => CreateHostRequestOfflineReply(),
            17 => CreateHostRequestOnlineReply(),
            _ => throw new InvalidDataException($"不支持的 S1F{request.Header.Function}。")
        };

        return Task.FromResult(Reply(request, body));
    }

    private SecsItem CreateS1F4Body(SecsItem? requestBody)
    {
        // An absent or empty request selects every registered SVID in registry order. Otherwise
        // values come back in request order, duplicates included.
        IReadOnlyList<uint> requestedIds = ReadRequestedIds(
            requestBody,
            _variableRegistry.GetStatusVariables().Select(variable => variable.Svid));

        return SecsItem.List(requestedIds.Select(svid =>
        {
            if (!_variableRegistry.TryGetStatusVariable(svid, out SecsGemVariableDefinition definition))
            {
                // An unknown SVID gets a zero-length item in its place.
                return SecsItem.List();
            }

            return _variableRegistry.GetValue(definition);
        }).ToArray());
    }

    /// <summary>
    /// Phase one validates every {id, value} pair and collects the results, and phase two commits
    /// them. So a rejection in phase one leaves every variable unchanged. A malformed pair replies
    /// 3, a rejected value replies its own ack, and a failed commit replies 2. An id that is not a
    /// single integer throws InvalidDataException instead of producing an ack.
    /// </summary>
    private SecsItem CreateS1F6Body(SecsItem? requestBody)
    {
        if (requestBody is null || !requestBody.IsList)
        {
            return SecsItem.Binary(3);
        }

        var pendingWrites = new List<(uint Id, string Value)>();
        foreach (SecsItem item in requestBody.Items)
        {
            if (!item.IsList || item.Items.Count != 2)
            {
                return SecsItem.Binary(3);
            }

            uint id = ReadSingleId(item.Items[0]);
            SecsGemVariableWriteResult result = _variableRegistry.ValidateWrite(id, item.Items[1]);
            if (result.Ack != GemStandard.VariableWriteAck.Accepted || result.Value is null)
            {
                return SecsItem.Binary(result.Ack);
            }

            pendingWrites.Add((id, result.Value));
        }

        foreach ((uint id, string value) in pendingWrites)
        {
            if (!_variableRegistry.TryCommitWrite(id, value))
            {
                return SecsItem.Binary(2);
            }
        }

        return SecsItem.Binary(GemStandard.VariableWriteAck.Accepted);
    }

    private SecsItem CreateS1F12Body(SecsItem? requestBody)
    {
        IReadOnlyList<SecsGemVariableDefinition> statusVariables = _variableRegistry.GetStatusVariables();
        IReadOnlyList<uint> requestedIds = ReadRequestedIds(
            requestBody,
            statusVariables.Select(variable => variable.Svid));

        return SecsItem.List(requestedIds.Select(svid =>
        {
            // Each entry is L[3] {SVID, name, units}.
            if (!_variableRegistry.TryGetStatusVariable(svid, out SecsGemVariableDefinition definition))
            {
                // An unknown SVID keeps its id, with zero-length name and units.
                return SecsItem.List(SecsItem.U4(svid), SecsItem.Ascii(string.Empty), SecsItem.Ascii(string.Empty));
            }

            return SecsItem.List(
                SecsItem.U4(definition.Svid),
                SecsItem.Ascii(definition.Name),
                SecsItem.Ascii(definition.Units));
        }).ToArray());
    }

    private SecsItem CreateEstablishCommunicationBody(SecsGemOptions options)
    {
        // The communication state is changed before the reply is built, and the ack is always
        // Accepted.
        _sessionState?.SetCommunicationState(GemCommunicationState.Communicating);
        return SecsItem.List(
            SecsItem.Binary(GemStandard.Commack.Accepted),
            SecsItem.List(
                SecsItem.Ascii(options.Mdln),
                SecsItem.Ascii(options.SoftRev)));
    }

    private SecsItem CreateHostRequestOfflineReply()
    {
        // A supplied state machine decides the ack. Without one, the reply depends on the
        // session's current mode.
        if (_controlStateMachine is not null)
        {
            return SecsItem.Binary(_controlStateMachine.AcknowledgeHostRequestOffline());
        }

        return CreateControlModeReply(GemControlMode.Offline, GemStandard.OfflineAck.AlreadyOffline, "收到 Host 离线请求");
    }

    private SecsItem CreateHostRequestOnlineReply()
    {
        if (_controlStateMachine is not null)
        {
            return SecsItem.Binary(_controlStateMachine.AcknowledgeHostRequestOnline());
        }

        return CreateControlModeReply(GemControlMode.OnlineRemote, GemStandard.OnlineAck.AlreadyOnline, "收到 Host 在线请求");
    }

    private SecsItem CreateControlModeReply(GemControlMode mode, byte alreadyAck, string reason)
    {
        // If the mode is already in effect, the reply is the given "already" ack and the callback
        // is not called. Otherwise the reply is 0, even when no callback is attached.
        if (IsAlreadyInControlMode(mode))
        {
            return SecsItem.Binary(alreadyAck);
        }

        _setControlMode?.Invoke(mode, reason);
        return SecsItem.Binary(0);
    }

    private bool IsAlreadyInControlMode(GemControlMode mode)
    {
        // Without session state the current mode is unknown, so the request is never treated as
        // already satisfied.
        if (_sessionState is null)
        {
            return false;
        }

        // For an online request, either OnlineLocal or OnlineRemote counts as already online.
        return mode == GemControlMode.Offline
            ? _sessionState.ControlMode == GemControlMode.Offline
            : _sessionState.ControlMode is GemControlMode.OnlineLocal or GemControlMode.OnlineRemote;
    }

    private static HsmsFrame Reply(HsmsFrame request, SecsItem body)
    {
        SecsHeader header = request.Header;
        return new HsmsFrame(SecsHeader.Data(header.DeviceId, header.Stream, (byte)(header.Function + 1), false, header.SystemBytes), body);
    }

    /// <summary>
    /// A null body, an empty list or a zero-length primitive selects all ids. Each list element
    /// must be a single id. A primitive array yields every value it holds, so a U4 of 8 bytes gives
    /// two ids.
    /// </summary>
    private static IReadOnlyList<uint> ReadRequestedIds(SecsItem? body, IEnumerable<uint> allIds)
    {
        if (body is null)
        {
            return allIds.ToArray();
        }

        if (body.IsList)
        {
            return body.Items.Count == 0
                ? allIds.ToArray()
                : body.Items.Select(ReadSingleId).ToArray();
        }

        if (body.Data.Length == 0)
        {
            return allIds.ToArray();
        }

        return ReadIdsFromPrimitive(body).ToArray();
    }

    private static uint ReadSingleId(SecsItem item)
    {
        uint[] values = ReadIdsFromPrimitive(item).ToArray();
        // For example, a U2 item holding 4 bytes yields two values and throws.
        if (values.Length != 1)
        {
            throw new InvalidDataException("SVID 列表元素必须是单个数值。 ");
        }

        return values[0];
    }

    /// <summary>
    /// Values are read big-endian. Signed types are cast with checked arithmetic, so a negative id
    /// such as I2 -1 throws OverflowException, and unsupported types or nested lists throw
    /// InvalidDataException.
    /// </summary>
    private static IReadOnlyList<uint> ReadIdsFromPrimitive(SecsItem item)
    {
        if (item.IsList)
        {
            throw new InvalidDataException("SVID 不能嵌套 List。");
        }

        byte[] data = item.Data.ToArray();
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
        // The length is divided with truncation, so a trailing partial element is dropped: 5 bytes
        // give 2 values.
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
            // Checked conversion turns a negative Int16 into an OverflowException instead of
            // wrapping to a large id.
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
}
