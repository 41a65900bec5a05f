/*
 * An immutable SECS message record holding the header fields and an optional item body. Create
 * range-checks the stream before building it, and ToHeader passes every field except the body to
 * SecsHeader.Data.
 */
using BRAVANIA.SecsGem.Secs2.Standards;

namespace BRAVANIA.SecsGem.Secs2;

public sealed record SecsMessage(
    ushort DeviceId,
    byte Stream,
    byte Function,
    bool WaitBit,
    uint SystemBytes,
    SecsItem? Body)
{
    public static SecsMessage Create(
        ushort deviceId,
        byte stream,
        byte function,
        bool waitBit,
        uint systemBytes,
        SecsItem? body = null)
    {
        // Only the stream is checked, and only here: the positional constructor accepts stream
        // 200, while Create throws for it.
        if (stream > HsmsStandard.MaxStream)
        {
            throw new ArgumentOutOfRangeException(nameof(stream), $"SECS stream must be between 0 and {HsmsStandard.MaxStream}.");
        }

        return new SecsMessage(deviceId, stream, function, waitBit, systemBytes, body);
    }

    public SecsHeader ToHeader()
    {
        return SecsHeader.Data(DeviceId, Stream, Function, WaitBit, SystemBytes);
    }
}
