/*
 * Represents one SECS-II item as a format code plus either raw big-endian bytes or a list of child
 * items, and no factory here fills both. The public factories convert typed values into wire
 * bytes, while FromRaw and FromItems let SecsItemCodec rebuild items from decoded data. Equality
 * and hashing are structural and walk the children recursively, so decoded items compare equal to
 * matching items built by hand.
 */
using System.Buffers.Binary;
using System.Collections.ObjectModel;

namespace BRAVANIA.SecsGem.Secs2;

public sealed class SecsItem : IEquatable<SecsItem>
{
    /// <summary>
    /// The constructor is private, so every instance comes from a factory that decides which of
    /// data and items stays empty.
    /// </summary>
    private SecsItem(SecsDataType dataType, byte[] data, IReadOnlyList<SecsItem> items)
    {
        DataType = dataType;
        Data = data;
        Items = items;
    }

    public SecsDataType DataType { get; }
    public ReadOnlyMemory<byte> Data { get; }
    public IReadOnlyList<SecsItem> Items { get; }
    public bool IsList => DataType == SecsDataType.List;

    /// <summary>
    /// Copies the argument array, so later changes the caller makes to it do not reach the list.
    /// </summary>
    public static SecsItem List(params SecsItem[] items)
        => new(SecsDataType.List, [], new ReadOnlyCollection<SecsItem>(items.ToArray()));

    public static SecsItem Binary(params byte[] values)
        => new(SecsDataType.Binary, values.ToArray(), []);

    /// <summary>
    /// Each flag becomes one byte: 0x01 for true and 0x00 for false.
    /// </summary>
    public static SecsItem Boolean(params bool[] values)
        => new(SecsDataType.Boolean, values.Select(static value => (byte)(value ? 0x01 : 0x00)).ToArray(), []);

    /// <summary>
    /// Encoding.ASCII replaces characters outside ASCII with '?', so non-ASCII text does not
    /// round-trip.
    /// </summary>
    public static SecsItem Ascii(string value)
        => new(SecsDataType.Ascii, System.Text.Encoding.ASCII.GetBytes(value), []);

    /// <summary>
    /// Values are stored as two's complement bytes, so -1 becomes 0xFF.
    /// </summary>
    public static SecsItem I1(params sbyte[] values)
        => new(SecsDataType.I1, values.Select(static value => unchecked((byte)value)).ToArray(), []);

    public static SecsItem I2(params short[] values)
        => FromBigEndian(SecsDataType.I2, values, sizeof(short), static (span, value) => BinaryPrimitives.WriteInt16BigEndian(span, value));

    public static SecsItem I4(params int[] values)
        => FromBigEndian(SecsDataType.I4, values, sizeof(int), static (span, value) => BinaryPrimitives.WriteInt32BigEndian(span, value));

    public static SecsItem I8(params long[] values)
        => FromBigEndian(SecsDataType.I8, values, sizeof(long), static (span, value) => BinaryPrimitives.WriteInt64BigEndian(span, value));

    public static SecsItem U1(params byte[] values)
        => new(SecsDataType.U1, values.ToArray(), []);

    public static SecsItem U2(params ushort[] values)
        => FromBigEndian(SecsDataType.U2, values, sizeof(ushort), static (span, value) => BinaryPrimitives.WriteUInt16BigEndian(span, value));

    public static SecsItem U4(params uint[] values)
        => FromBigEndian(SecsDataType.U4, values, sizeof(uint), static (span, value) => BinaryPrimitives.WriteUInt32BigEndian(span, value));

    public static SecsItem U8(params ulong[] values)
        => FromBigEndian(SecsDataType.U8, values, sizeof(ulong), static (span, value) => BinaryPrimitives.WriteUInt64BigEndian(span, value));

    public static SecsItem F4(params float[] values)
    {
        var bytes = new byte[values.Length * sizeof(float)];
        for (var i = 0; i < values.Length; i++)
            BinaryPrimitives.WriteSingleBigEndian(bytes.AsSpan(i * sizeof(float), sizeof(float)), values[i]);
        return new SecsItem(SecsDataType.F4, bytes, []);
    }

    public static SecsItem F8(params double[] values)
    {
        var bytes = new byte[values.Length * sizeof(double)];
        for (var i = 0; i < values.Length; i++)
            BinaryPrimitives.WriteDoubleBigEndian(bytes.AsSpan(i * sizeof(double), sizeof(double)), values[i]);
        return new SecsItem(SecsDataType.F8, bytes, []);
    }

    /// <summary>
    /// Copies data, so the item does not share the caller's array.
    /// </summary>
    internal static SecsItem FromRaw(SecsDataType dataType, byte[] data)
        => new(dataType, data.ToArray(), []);

    internal static SecsItem FromItems(IReadOnlyList<SecsItem> items)
        => new(SecsDataType.List, [], new ReadOnlyCollection<SecsItem>(items.ToArray()));

    /// <summary>
    /// Writes each value into its own fixed-size slot; for example, I4(1, 2) yields 00 00 00 01 00
    /// 00 00 02.
    /// </summary>
    private static SecsItem FromBigEndian<T>(SecsDataType dataType, T[] values, int size, Action<Span<byte>, T> write)
    {
        var bytes = new byte[values.Length * size];
        for (var i = 0; i < values.Length; i++)
            write(bytes.AsSpan(i * size, size), values[i]);
        return new SecsItem(dataType, bytes, []);
    }

    public override bool Equals(object? obj)
        => obj is SecsItem item && Equals(item);

    public bool Equals(SecsItem? other)
    {
        // Compares type, payload bytes and child count first, then recurses into the children in
        // order.
        if (other is null || DataType != other.DataType || !Data.Span.SequenceEqual(other.Data.Span) || Items.Count != other.Items.Count)
            return false;
        for (var i = 0; i < Items.Count; i++)
            if (!Items[i].Equals(other.Items[i]))
                return false;
        return true;
    }

    /// <summary>
    /// Hashes the same parts that Equals compares, with each child adding its own recursive hash,
    /// so equal items get equal hashes.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(DataType);
        foreach (var b in Data.Span)
            hash.Add(b);
        foreach (var item in Items)
            hash.Add(item);
        return hash.ToHashCode();
    }
}
