/*
 * Holds the fields of an HSMS message header and converts them to and from a ten-byte wire layout:
 * device id, stream with wait bit, function, PType, SType and system bytes. Data and Control fill
 * in PType, SType and the fixed control stream and function, so IsDataMessage reflects which
 * factory built a header.
 */
using System.Buffers.Binary;
using BRAVANIA.SecsGem.Secs2.Standards;

namespace BRAVANIA.SecsGem.Secs2;

public readonly record struct SecsHeader(
    ushort DeviceId,
    byte Stream,
    byte Function,
    bool WaitBit,
    byte PType,
    HsmsMessageType SType,
    uint SystemBytes)
{
    public const int Length = HsmsStandard.HeaderLength;

    /// <summary>
    /// Both fields must match, so a header with SType 0 but another PType does not count as data,
    /// and HsmsFrameCodec then rejects any body on it.
    /// </summary>
    public bool IsDataMessage => PType == HsmsStandard.DataMessagePType && SType == HsmsMessageType.DataMessage;

    public static SecsHeader Data(ushort deviceId, byte stream, byte function, bool waitBit, uint systemBytes)
        => new(deviceId, stream, function, waitBit, HsmsStandard.DataMessagePType, HsmsMessageType.DataMessage, systemBytes);

    public static SecsHeader Control(ushort deviceId, HsmsMessageType messageType, uint systemBytes)
        => new(deviceId, HsmsStandard.ControlMessageStream, HsmsStandard.ControlMessageFunction, false, 0, messageType, systemBytes);

    public void WriteTo(Span<byte> destination)
    {
        if (destination.Length < Length)
            throw new ArgumentException("Destination is shorter than HSMS header length.", nameof(destination));
        BinaryPrimitives.WriteUInt16BigEndian(destination[..2], DeviceId);
        // Byte 2 holds the stream in its low bits and the wait flag in the WaitBitMask bit; Parse
        // separates them again with StreamMask.
        destination[2] = (byte)(Stream | (WaitBit ? HsmsStandard.WaitBitMask : 0));
        destination[3] = Function;
        destination[4] = PType;
        destination[5] = (byte)SType;
        BinaryPrimitives.WriteUInt32BigEndian(destination[6..10], SystemBytes);
    }

    public static SecsHeader Parse(ReadOnlySpan<byte> source)
    {
        if (source.Length < Length)
            throw new InvalidDataException("HSMS header is shorter than 10 bytes.");
        var sType = source[5];
        // Unknown SType values are rejected, but PType is kept as read without any check.
        if (!Enum.IsDefined(typeof(HsmsMessageType), sType))
            throw new InvalidDataException($"Unsupported HSMS SType {sType}.");
        var streamByte = source[2];
        return new SecsHeader(
            BinaryPrimitives.ReadUInt16BigEndian(source[..2]),
            (byte)(streamByte & HsmsStandard.StreamMask),
            source[3],
            (streamByte & HsmsStandard.WaitBitMask) != 0,
            source[4],
            (HsmsMessageType)sType,
            BinaryPrimitives.ReadUInt32BigEndian(source[6..10]));
    }
}
