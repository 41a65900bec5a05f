/*
 * Answers stream 5 alarm requests from the host: S5F3 sets the enabled flag for listed or all
 * alarms, while S5F5 and S5F7 return alarm ID and text pairs, the latter only for enabled alarms.
 * Incoming S5F2 frames are taken but get no reply. Alarm definitions are loaded from the settings
 * service on each request. An optional host state object holds per-alarm enabled flags that
 * override the definitions' defaults. Private readers turn the request's ID items into unsigned
 * integers, and an empty or missing item stands for every defined alarm.
 */
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Gem.Definitions;
using BRAVANIA.SecsGem.Gem.Models;
using BRAVANIA.SecsGem.Gem.Standards;
using BRAVANIA.SecsGem.Secs2;
using System.Buffers.Binary;

namespace BRAVANIA.SecsGem.Gem.Handlers;

public sealed class S5AlarmStreamHandler : ISecsStreamHandler
{
    private readonly ISecsGemSettings _settingsService;
    /// <summary>
    /// When null, S5F3 still acknowledges but stores nothing, and S5F7 falls back to each
    /// definition's own Enabled value.
    /// </summary>
    private readonly SecsGemHostDynamicState? _hostDynamicState;

    public S5AlarmStreamHandler(
        ISecsGemSettings settingsService,
        SecsGemHostDynamicState? hostDynamicState = null)
    {
        _settingsService = settingsService;
        _hostDynamicState = hostDynamicState;
    }

    public byte Stream => 5;

    public bool CanHandle(byte stream, byte function)
    {
        // Function 2 is claimed here so HandleAsync can take S5F2 frames and return no reply for
        // them.
        return stream == Stream && function is 2 or 3 or 5 or 7;
    }

    public Task<HsmsFrame?> HandleAsync(HsmsFrame request, CancellationToken cancellationToken)
    {
        if (request.Header.Function == 2)
        {
            return Task.FromResult<HsmsFrame?>(null);
        }

        // S5F5 and S5F7 share one builder, and the flag limits S5F7 to enabled alarms; the
        // throwing arm is reached by no function that CanHandle admits.
        SecsItem body = request.Header.Function switch
        {
            3 => CreateS5F4Body(request.Body),
            5 => CreateS5F6Body(request.Body, enabledOnly: false),
            7 => CreateS5F6Body(request.Body, enabledOnly: true),
            _ => throw new InvalidDataException($"不支持的 S5F{request.Header.Function}。")
        };

        return Task.FromResult<HsmsFrame?>(Reply(request, body));
    }

    private SecsItem CreateS5F4Body(SecsItem? requestBody)
    {
        if (requestBody is null
            || !requestBody.IsList
            || requestBody.Items.Count != 2)
        {
            return SecsItem.Binary([GemStandard.EnableAlarmAck.Denied]);
        }

        // ALED is a one-byte binary item; the integer forms are read too. Any nonzero value
        // enables. Zero disables. A list or a multi-value item here throws instead of returning a
        // status code.
        SecsItem aled = requestBody.Items[0];
        bool enable = (aled.DataType == SecsDataType.Binary && aled.Data.Length == 1 ? aled.Data.Span[0] : ReadSingleId(aled)) != 0;
        IReadOnlyList<SecsGemAlarmDefinition> allAlarms = _settingsService.LoadAlarmDefinitions().ToList();
        // An empty ID list means every defined alarm, so such a request always passes the
        // unknown-ID check below.
        IReadOnlyList<uint> requestedAlids = ReadRequestedIds(requestBody.Items[1], allAlarms.Select(definition => definition.AlId));
        var knownAlids = allAlarms.Select(definition => definition.AlId).ToHashSet();

        // Validation runs before any change, so one unknown ID, such as 99 among defined alarms 1
        // and 2, rejects the whole request and leaves every alarm as it was.
        if (requestedAlids.Any(alid => !knownAlids.Contains(alid)))
        {
            return SecsItem.Binary([GemStandard.EnableAlarmAck.UnknownAlarm]);
        }

        _hostDynamicState?.SetAlarmEnabled(requestedAlids, enable);
        return SecsItem.Binary([GemStandard.EnableAlarmAck.Accepted]);
    }

    private SecsItem CreateS5F6Body(SecsItem? requestBody, bool enabledOnly)
    {
        IReadOnlyList<SecsGemAlarmDefinition> allAlarms = _settingsService.LoadAlarmDefinitions();
        // The hash set collapses duplicates, and IDs with no definition are dropped; a request for
        // 7, 7 and 99 with only 7 defined yields one entry, and the reply order follows the
        // definitions, not the request.
        var requestedAlids = ReadRequestedIds(requestBody, allAlarms.Select(definition => definition.AlId))
            .ToHashSet();

        SecsGemAlarmDefinition[] responseAlarms = allAlarms
            .Where(definition => requestedAlids.Contains(definition.AlId))
            .Where(definition => !enabledOnly || IsAlarmEnabled(definition))
            .ToArray();

        // Each entry is a two-item list holding the ALID as U4 and the alarm text as ASCII; no
        // matches give an empty list.
        return SecsItem.List(responseAlarms.Select(definition => SecsItem.List(
            SecsItem.U4(definition.AlId),
            SecsItem.Ascii(definition.AlarmText)))
            .ToArray());
    }

    private bool IsAlarmEnabled(SecsGemAlarmDefinition definition)
    {
        // A stored host flag wins, and an alarm absent from the host state uses its definition's
        // default.
        return _hostDynamicState is not null
            && _hostDynamicState.TryGetAlarmEnabled(definition.AlId, out bool enabled)
                ? enabled
                : definition.Enabled;
    }

    private static HsmsFrame Reply(HsmsFrame request, SecsItem body)
    {
        // The reply keeps the device ID and system bytes so the host can pair it with its primary,
        // uses the next function number, and clears the wait bit.
        return new HsmsFrame(
            SecsHeader.Data(
                request.Header.DeviceId,
                request.Header.Stream,
                (byte)(request.Header.Function + 1),
                false,
                request.Header.SystemBytes),
            body);
    }

    private static IReadOnlyList<uint> ReadRequestedIds(
        SecsItem? body,
        IEnumerable<uint> allIds)
    {
        // Null, an empty list and a zero-length value all mean every known ID; a list is read as
        // one single value per element, while a lone item may carry several values.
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

        return body.Data.Length == 0
            ? allIds.ToArray()
            : ReadIdsFromPrimitive(body).ToArray();
    }

    private static uint ReadSingleId(SecsItem item)
    {
        uint[] values = ReadIdsFromPrimitive(item).ToArray();
        if (values.Length != 1)
        {
            throw new InvalidDataException("SVID 列表元素必须是单个数值。 ");
        }

        return values[0];
    }

    private static IReadOnlyList<uint> ReadIdsFromPrimitive(SecsItem item)
    {
        if (item.IsList)
        {
            throw new InvalidDataException("SVID 不能嵌套 List。");
        }

        // Signed types use checked casts, so a negative ID, such as I2 bytes FF FE meaning -2,
        // throws OverflowException rather than InvalidDataException.
        byte[] data = item.Data.ToArray();
        return item.DataType switch
        {
            SecsDataType.U1 => [.. data.Select(value => (uint)value)],
            SecsDataType.U2 => ReadU2Values(data),
            SecsDataType.U4 => ReadU4Values(data),
            SecsDataType.I1 => [.. data.Select(value => checked((uint)(sbyte)value))],
            SecsDataType.I2 => ReadI2Values(data),
            SecsDataType.I4 => ReadI4Values(data),
            _ => throw new InvalidDataException($"不支持的 SVID 类型：{item.DataType}")
        };
    }

    private static uint[] ReadU2Values(byte[] data)
    {
        // Integer division drops a trailing partial element, so five bytes give two big-endian
        // values: 00 01 00 02 FF reads as 1 and 2.
        var values = new uint[data.Length / 2];
        for (int index = 0; index < values.Length; index++)
        {
            values[index] = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(index * 2, 2));
        }

        return values;
    }

    private static uint[] ReadU4Values(byte[] data)
    {
        var values = new uint[data.Length / 4];
        for (int index = 0; index < values.Length; index++)
        {
            values[index] = BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(index * 4, 4));
        }

        return values;
    }

    private static uint[] ReadI2Values(byte[] data)
    {
        var values = new uint[data.Length / 2];
        for (int index = 0; index < values.Length; index++)
        {
            short value = BinaryPrimitives.ReadInt16BigEndian(data.AsSpan(index * 2, 2));
            values[index] = checked((uint)value);
        }

        return values;
    }

    private static uint[] ReadI4Values(byte[] data)
    {
        var values = new uint[data.Length / 4];
        for (int index = 0; index < values.Length; index++)
        {
            int value = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(index * 4, 4));
            values[index] = checked((uint)value);
        }

        return values;
    }
}
