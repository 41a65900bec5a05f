/*
 * Serves the host's spool requests on stream 6: S6F23 pulls the next spooled message of any kind,
 * and S6F25 pulls the next one for a given stream and function. Both replies are a status byte
 * followed either by the message as stream, function and body or by an empty list. Without a spool
 * service, every such request gets status 2. S6F2 and S6F12 frames are taken but never answered.
 */
using BRAVANIA.SecsGem.Gem.Abstractions;
using BRAVANIA.SecsGem.Secs2;
using System.Buffers.Binary;

namespace BRAVANIA.SecsGem.Gem.Handlers;

public sealed class S6EventReportStreamHandler : ISecsStreamHandler
{
    private readonly ISecsGemSpoolService? _spoolService;

    public S6EventReportStreamHandler(ISecsGemSpoolService? spoolService = null)
    {
        _spoolService = spoolService;
    }

    public byte Stream => 6;

    public bool CanHandle(byte stream, byte function)
    {
        return stream == Stream && function is 2 or 12 or 23 or 25;
    }

    public Task<HsmsFrame?> HandleAsync(HsmsFrame request, CancellationToken cancellationToken)
    {
        if (request.Header.Function is 2 or 12)
        {
            return Task.FromResult<HsmsFrame?>(null);
        }

        SecsItem body = request.Header.Function switch
        {
            23 => CreateS6F24Body(),
            25 => CreateS6F26Body(request.Body),
            _ => throw new InvalidDataException($"不支持的 S6F{request.Header.Function}。")
        };

        return Task.FromResult<HsmsFrame?>(Reply(request, body));
    }

    private SecsItem CreateS6F24Body()
    {
        if (_spoolService is null)
        {
            return SecsItem.List(
                SecsItem.Binary([2]),
                SecsItem.List([]));
        }

        // An empty queue still reports status 0, so the host tells it apart from a delivered
        // message only by the empty list.
        if (!_spoolService.TryDequeue(out SecsGemSpooledMessage? item) || item is null)
        {
            return SecsItem.List(
                SecsItem.Binary([0]),
                SecsItem.List([]));
        }

        return SecsItem.List(
            SecsItem.Binary([0]),
            CreateSpooledMessageItem(item));
    }

    private SecsItem CreateS6F26Body(SecsItem? requestBody)
    {
        if (_spoolService is null)
        {
            return SecsItem.List(
                SecsItem.Binary([2]),
                SecsItem.List([]));
        }

        // A malformed stream and function pair gives status 1, and this is checked before
        // spoolability.
        if (!TryReadStreamFunction(requestBody, out byte stream, out byte function))
        {
            return SecsItem.List(
                SecsItem.Binary([1]),
                SecsItem.List([]));
        }

        // A bare message with zero device ID and system bytes is built only to ask the spool
        // service whether that stream and function may be spooled; pairs that may not give status
        // 2.
        var request = SecsMessage.Create(0, stream, function, false, 0);
        if (!_spoolService.IsSpoolable(request))
        {
            return SecsItem.List(
                SecsItem.Binary([2]),
                SecsItem.List([]));
        }

        if (!_spoolService.TryDequeue(stream, function, out SecsGemSpooledMessage? item) || item is null)
        {
            return SecsItem.List(
                SecsItem.Binary([0]),
                SecsItem.List([]));
        }

        return SecsItem.List(
            SecsItem.Binary([0]),
            CreateSpooledMessageItem(item));
    }

    private static SecsItem CreateSpooledMessageItem(SecsGemSpooledMessage item)
    {
        // A message stored without a body is sent with an empty list in its place.
        return SecsItem.List(
            SecsItem.U1(item.Message.Stream),
            SecsItem.U1(item.Message.Function),
            item.Message.Body ?? SecsItem.List([]));
    }

    private static bool TryReadStreamFunction(SecsItem? body, out byte stream, out byte function)
    {
        // The outputs are set first because a C# out parameter must be assigned on every return
        // path, including the early false.
        stream = 0;
        function = 0;
        if (body is null || !body.IsList || body.Items.Count != 2)
        {
            return false;
        }

        // Both exception kinds become false; for example, a U2 value of 300 passes ReadSingleId
        // but overflows the checked byte cast.
        try
        {
            stream = checked((byte)ReadSingleId(body.Items[0]));
            function = checked((byte)ReadSingleId(body.Items[1]));
            return true;
        }
        catch (InvalidDataException)
        {
            return false;
        }
        catch (OverflowException)
        {
            return false;
        }
    }

    private static HsmsFrame Reply(HsmsFrame request, SecsItem body)
    {
        // The reply echoes the device ID and system bytes, takes the next function number and has
        // the wait bit cleared.
        return new HsmsFrame(
            SecsHeader.Data(
                request.Header.DeviceId,
                request.Header.Stream,
                (byte)(request.Header.Function + 1),
                false,
                request.Header.SystemBytes),
            body);
    }

    private static uint ReadSingleId(SecsItem item)
    {
        if (item.IsList)
        {
            throw new InvalidDataException("Stream/Function 不能嵌套 List。");
        }

        byte[] data = item.Data.ToArray();
        // Only one value of an unsigned type at exactly its width is read, so U1 06 and U4 00 00
        // 00 06 both give 6, while signed types or multi-value items throw.
        return item.DataType switch
        {
            SecsDataType.U1 when data.Length == 1 => data[0],
            SecsDataType.U2 when data.Length == 2 => BinaryPrimitives.ReadUInt16BigEndian(data),
            SecsDataType.U4 when data.Length == 4 => BinaryPrimitives.ReadUInt32BigEndian(data),
            _ => throw new InvalidDataException($"不支持的 Stream/Function 类型：{item.DataType}")
        };
    }
}
