/*
 * Encodes and decodes SECS-II items: one format byte whose upper six bits give the type and whose
 * lower two bits give the number of length bytes that follow, then a big-endian length, then
 * either the payload bytes or, for lists, that many child items. Encoding writes recursively into
 * a MemoryStream. Decoding walks a span with a shared offset that each nested call advances.
 */
using System.Runtime.CompilerServices;

namespace BRAVANIA.SecsGem.Secs2;

public static class SecsItemCodec
{
    /// <summary>
    /// Three length bytes can express at most 16,777,215.
    /// </summary>
    private const int MaxItemLength = (1 << 24) - 1;
    /// <summary>
    /// The smallest possible child encoding: a format byte plus one length byte.
    /// </summary>
    private const int MinEncodedItemLength = 2;

    public static byte[] Encode(SecsItem item)
    {
        using var stream = new MemoryStream();
        EncodeTo(stream, item);
        return stream.ToArray();
    }

    public static SecsItem Decode(ReadOnlySpan<byte> data)
    {
        var offset = 0;
        var item = Decode(data, ref offset);
        // The whole input must be used up by exactly one top-level item.
        if (offset != data.Length)
            throw new InvalidDataException("SECS-II item contains trailing bytes.");
        return item;
    }

    internal static void EncodeTo(Stream stream, SecsItem item)
    {
        if (item.IsList)
        {
            // For lists, the length field holds the child count rather than a byte count.
            WriteHeader(stream, SecsDataType.List, item.Items.Count);
            foreach (var child in item.Items)
                EncodeTo(stream, child);
            return;
        }

        var data = item.Data.Span;
        WriteHeader(stream, item.DataType, data.Length);
        stream.Write(data);
    }

    private static SecsItem Decode(ReadOnlySpan<byte> data, ref int offset)
    {
        // Deep nesting ends in InvalidDataException instead of overflowing the stack.
        if (!RuntimeHelpers.TryEnsureSufficientExecutionStack())
            throw new InvalidDataException("SECS-II item nesting is too deep.");
        if (offset >= data.Length)
            throw new InvalidDataException("Missing SECS-II item header.");
        var format = data[offset++];
        var lengthBytes = format & 0x03;
        if (lengthBytes == 0)
            throw new InvalidDataException("SECS-II item length must use 1 to 3 bytes.");
        var rawType = (byte)(format & 0xFC);
        if (!Enum.IsDefined(typeof(SecsDataType), rawType))
            throw new InvalidDataException($"Unsupported SECS-II data type 0x{rawType:X2}.");
        if (offset + lengthBytes > data.Length)
            throw new InvalidDataException("Truncated SECS-II item length.");
        var length = 0;
        for (var i = 0; i < lengthBytes; i++)
            length = (length << 8) | data[offset++];
        var type = (SecsDataType)rawType;
        if (type == SecsDataType.List)
        {
            // Guards the capacity allocation below: with 10 bytes left, a list may declare at most
            // 5 children.
            if (length > (data.Length - offset) / MinEncodedItemLength)
                throw new InvalidDataException("SECS-II list declares more items than the remaining data can hold.");
            var children = new List<SecsItem>(length);
            for (var i = 0; i < length; i++)
                children.Add(Decode(data, ref offset));
            return SecsItem.FromItems(children);
        }
        if (offset + length > data.Length)
            throw new InvalidDataException("SECS-II item body is shorter than declared length.");
        // Rejects lengths that are not a whole number of elements, such as 6 bytes for an I4.
        ValidatePrimitiveLength(type, length);
        var body = data.Slice(offset, length).ToArray();
        offset += length;
        return SecsItem.FromRaw(type, body);
    }

    private static void WriteHeader(Stream stream, SecsDataType dataType, int length)
    {
        if (length < 0 || length > MaxItemLength)
            throw new InvalidDataException($"SECS-II item length {length} exceeds the supported maximum.");
        // Picks the fewest length bytes; for example, length 300 needs two, written as 0x01 0x2C
        // after a format byte of type | 2.
        var lengthBytes = length <= 0xFF ? 1 : length <= 0xFFFF ? 2 : 3;
        stream.WriteByte((byte)((byte)dataType | lengthBytes));
        for (var i = (lengthBytes - 1) * 8; i >= 0; i -= 8)
            stream.WriteByte((byte)(length >> i));
    }

    private static void ValidatePrimitiveLength(SecsDataType dataType, int length)
    {
        // Element size for each type, used only to check divisibility; List never reaches this
        // switch.
        var itemSize = dataType switch
        {
            SecsDataType.Binary or SecsDataType.Boolean or SecsDataType.Ascii or SecsDataType.I1 or SecsDataType.U1 => 1,
            SecsDataType.I2 or SecsDataType.U2 => 2,
            SecsDataType.I4 or SecsDataType.F4 or SecsDataType.U4 => 4,
            SecsDataType.I8 or SecsDataType.F8 or SecsDataType.U8 => 8,
            _ => throw new InvalidDataException($"Unsupported SECS-II data type {dataType}.")
        };
        if (length % itemSize != 0)
            throw new InvalidDataException($"SECS-II item length {length} is invalid for {dataType}.");
    }
}
