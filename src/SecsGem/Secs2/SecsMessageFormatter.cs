/*
 * Turns SECS messages into indented text. FormatMessage writes one header line, such as "RX S1F1 W
 * SystemBytes=5:". If there is a body, it hands the body to AppendItem, which recurses into list
 * children with four more spaces per level. Leaf items go through GetTypeName, GetElementCount and
 * FormatPrimitiveValue, which decodes the raw bytes by data type.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Text;

namespace BRAVANIA.SecsGem.Secs2;

public static class SecsMessageFormatter
{
    /// <summary>
    /// The direction text is written as given, and the numbers use the invariant culture, so their
    /// digits never depend on the thread's culture.
    /// </summary>
    public static string FormatMessage(string direction, SecsHeader header, SecsItem? body)
    {
        var builder = new StringBuilder();
        builder
            .Append(direction)
            .Append(' ')
            .Append('S')
            .Append(header.Stream.ToString(CultureInfo.InvariantCulture))
            .Append('F')
            .Append(header.Function.ToString(CultureInfo.InvariantCulture));

        if (header.WaitBit)
        {
            _ = builder.Append(" W");
        }

        _ = builder
            .Append(" SystemBytes=")
            .Append(header.SystemBytes.ToString(CultureInfo.InvariantCulture))
            .Append(':');

        // With no body the text ends at the colon, with no newline after it.
        if (body is not null)
        {
            _ = builder.AppendLine();
            // For example, a list holding one U2 item of 300 gives "    <L,1", then "        <U2,1
            // 300>", then "    >", with no newline after the final bracket.
            AppendItem(builder, body, depth: 1, isLast: true);
        }

        return builder.ToString();
    }

    /// <summary>
    /// The header is rebuilt from the message's own fields through ToHeader.
    /// </summary>
    public static string FormatMessage(string direction, SecsMessage message)
    {
        return FormatMessage(direction, message.ToHeader(), message.Body);
    }

    /// <summary>
    /// Writes one item and leaves the cursor at the end of its line; a newline is added after every
    /// item except the message body, so a list's closing bracket lands on its own line.
    /// </summary>
    private static void AppendItem(StringBuilder builder, SecsItem item, int depth, bool isLast)
    {
        // Depth 1 gives four spaces and depth 2 gives eight.
        var indent = new string(' ', depth * 4);
        _ = builder.Append(indent);

        if (item.IsList)
        {
            _ = builder
                .Append("<L,")
                .Append(item.Items.Count.ToString(CultureInfo.InvariantCulture));

            // An empty list closes on the same line as "<L,0>" and skips the indented closing
            // bracket; like any other item it then gets the newline below.
            if (item.Items.Count == 0)
            {
                _ = builder.Append('>');
            }
            else
            {
                _ = builder.AppendLine();
                for (var index = 0; index < item.Items.Count; index++)
                {
                    AppendItem(builder, item.Items[index], depth + 1, isLast: false);
                }

                _ = builder.Append(indent).Append('>');
            }
        }
        else
        {
            // The count is in elements, not bytes: eight bytes of U4 give 2.
            var count = GetElementCount(item);
            _ = builder
                .Append('<')
                .Append(GetTypeName(item.DataType))
                .Append(',')
                .Append(count.ToString(CultureInfo.InvariantCulture));

            var value = FormatPrimitiveValue(item);
            // Empty Binary, Boolean or numeric data yield an empty string and print as, for
            // example, "<B,0>". Empty Ascii still yields "''", so it prints "<A,0 ''>".
            if (!string.IsNullOrWhiteSpace(value))
            {
                _ = builder.Append(' ').Append(value);
            }

            _ = builder.Append('>');
        }

        if (!isLast)
        {
            _ = builder.AppendLine();
        }
    }

    /// <summary>
    /// List, Binary, Boolean and Ascii get short names; every other type prints its enum name, such
    /// as U4 or F8.
    /// </summary>
    private static string GetTypeName(SecsDataType dataType)
    {
        return dataType switch
        {
            SecsDataType.List => "L",
            SecsDataType.Binary => "B",
            SecsDataType.Boolean => "BOOLEAN",
            SecsDataType.Ascii => "A",
            _ => dataType.ToString().ToUpperInvariant()
        };
    }

    private static int GetElementCount(SecsItem item)
    {
        if (item.IsList)
        {
            return item.Items.Count;
        }

        // Bytes per element: Ascii, Binary and Boolean count one element per byte, and an unlisted
        // type also falls back to 1.
        var width = item.DataType switch
        {
            SecsDataType.I1 or SecsDataType.U1 or SecsDataType.Ascii or SecsDataType.Binary or SecsDataType.Boolean => 1,
            SecsDataType.I2 or SecsDataType.U2 => 2,
            SecsDataType.I4 or SecsDataType.U4 or SecsDataType.F4 => 4,
            SecsDataType.I8 or SecsDataType.U8 or SecsDataType.F8 => 8,
            _ => 1
        };

        // Integer division drops a trailing partial element, so 6 bytes of U4 count as 1.
        return item.Data.Length / width;
    }

    /// <summary>
    /// Multi-byte values are read big-endian, so U2 bytes 0x01 0x2C give 300, and values are joined
    /// by single spaces.
    /// </summary>
    private static string FormatPrimitiveValue(SecsItem item)
    {
        var data = item.Data.Span;
        // Encoding.ASCII turns bytes above 0x7F into '?', any nonzero Boolean byte reads as TRUE,
        // I1 reinterprets 0xFF as -1, and floats keep '.' as the decimal separator.
        return item.DataType switch
        {
            SecsDataType.Ascii => $"'{Encoding.ASCII.GetString(data)}'",
            SecsDataType.Binary => FormatBytes(data),
            SecsDataType.Boolean => string.Join(' ', data.ToArray().Select(value => value == 0 ? "FALSE" : "TRUE")),
            SecsDataType.I1 => string.Join(' ', data.ToArray().Select(value => ((sbyte)value).ToString(CultureInfo.InvariantCulture))),
            SecsDataType.U1 => string.Join(' ', data.ToArray().Select(value => value.ToString(CultureInfo.InvariantCulture))),
            SecsDataType.I2 => FormatValues(data, 2, slice => BinaryPrimitives.ReadInt16BigEndian(slice).ToString(CultureInfo.InvariantCulture)),
            SecsDataType.U2 => FormatValues(data, 2, slice => BinaryPrimitives.ReadUInt16BigEndian(slice).ToString(CultureInfo.InvariantCulture)),
            SecsDataType.I4 => FormatValues(data, 4, slice => BinaryPrimitives.ReadInt32BigEndian(slice).ToString(CultureInfo.InvariantCulture)),
            SecsDataType.U4 => FormatValues(data, 4, slice => BinaryPrimitives.ReadUInt32BigEndian(slice).ToString(CultureInfo.InvariantCulture)),
            SecsDataType.I8 => FormatValues(data, 8, slice => BinaryPrimitives.ReadInt64BigEndian(slice).ToString(CultureInfo.InvariantCulture)),
            SecsDataType.U8 => FormatValues(data, 8, slice => BinaryPrimitives.ReadUInt64BigEndian(slice).ToString(CultureInfo.InvariantCulture)),
            SecsDataType.F4 => FormatValues(data, 4, slice => BinaryPrimitives.ReadSingleBigEndian(slice).ToString(CultureInfo.InvariantCulture)),
            SecsDataType.F8 => FormatValues(data, 8, slice => BinaryPrimitives.ReadDoubleBigEndian(slice).ToString(CultureInfo.InvariantCulture)),
            _ => string.Empty
        };
    }

    /// <summary>
    /// Each byte becomes two upper-case hex digits, so 10 prints as 0A.
    /// </summary>
    private static string FormatBytes(ReadOnlySpan<byte> data)
    {
        return string.Join(' ', data.ToArray().Select(value => value.ToString("X2", CultureInfo.InvariantCulture)));
    }

    /// <summary>
    /// Formats consecutive size-byte slices in order. If the length is not a multiple of size, the
    /// last Slice throws ArgumentOutOfRangeException.
    /// </summary>
    private static string FormatValues(ReadOnlySpan<byte> data, int size, Func<ReadOnlySpan<byte>, string> format)
    {
        var values = new List<string>(data.Length / size);
        for (var index = 0; index < data.Length; index += size)
        {
            values.Add(format(data.Slice(index, size)));
        }

        return string.Join(' ', values);
    }
}
