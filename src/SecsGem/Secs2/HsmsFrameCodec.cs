/*
 * Turns HSMS frames into bytes and back: a four-byte big-endian length prefix, then the header,
 * then an optionally encoded SECS-II body. Decode checks the prefix against the buffer before
 * DecodePayload splits the header from the body and hands the body to SecsItemCodec.
 */
using System.Buffers.Binary;

namespace BRAVANIA.SecsGem.Secs2;

public static class HsmsFrameCodec
{
    /// <summary>
    /// Upper bound on the declared payload length, 4 MiB, which Decode applies unless the caller
    /// passes another limit.
    /// </summary>
    public const int DefaultMaxFrameLength = 4 * 1024 * 1024;

    public static byte[] Encode(HsmsFrame frame)
    {
        var body = frame.Body is null ? [] : SecsItemCodec.Encode(frame.Body);
        // The prefix counts header and body but not its own four bytes, so a frame with no body
        // gets a prefix equal to the header length.
        var length = SecsHeader.Length + body.Length;
        var encoded = new byte[4 + length];
        BinaryPrimitives.WriteInt32BigEndian(encoded.AsSpan(0, 4), length);
        frame.Header.WriteTo(encoded.AsSpan(4, SecsHeader.Length));
        body.CopyTo(encoded.AsSpan(4 + SecsHeader.Length));
        return encoded;
    }

    public static HsmsFrame Decode(ReadOnlySpan<byte> frame, int maxFrameLength = DefaultMaxFrameLength)
    {
        if (frame.Length < 4)
            throw new InvalidDataException("HSMS frame is missing length prefix.");
        var length = BinaryPrimitives.ReadInt32BigEndian(frame[..4]);
        // This check also rejects a negative prefix, because the big-endian read is signed.
        if (length < SecsHeader.Length)
            throw new InvalidDataException("HSMS payload length is shorter than header length.");
        if (length > maxFrameLength)
            throw new InvalidDataException($"HSMS payload length {length} exceeds maximum {maxFrameLength}.");
        if (frame.Length - 4 < length)
            throw new InvalidDataException("HSMS frame is shorter than declared length.");
        if (frame.Length - 4 > length)
            throw new InvalidDataException("HSMS frame contains trailing bytes.");
        return DecodePayload(frame.Slice(4, length));
    }

    public static HsmsFrame DecodePayload(ReadOnlySpan<byte> payload)
    {
        if (payload.Length < SecsHeader.Length)
            throw new InvalidDataException("HSMS payload is shorter than header length.");
        var header = SecsHeader.Parse(payload[..SecsHeader.Length]);
        var body = payload[SecsHeader.Length..];
        if (!header.IsDataMessage && body.Length > 0)
            throw new InvalidDataException("HSMS control message must not contain SECS-II body.");
        return new HsmsFrame(header, body.Length == 0 ? null : SecsItemCodec.Decode(body));
    }
}
