/*
 * Converts between SECS-II items and the text form stored for status variables, keyed by a type
 * name such as U4, ASCII or F8. Text to item parses one scalar, a string or a byte list with
 * invariant culture. Item to text demands the exact data type and byte length, reads big-endian,
 * and writes formats that the text-to-item path accepts again. IsWithinRange checks numeric text
 * against optional bounds. Unsupported types and bad values surface as FormatException or
 * OverflowException.
 */
using System;
using System.Buffers.Binary;
using System.Globalization;
using System.Linq;
using System.Text;
using BRAVANIA.SecsGem.Gem.Definitions;
using BRAVANIA.SecsGem.Secs2;
namespace BRAVANIA.SecsGem.Gem.Services;
/// <summary>
/// GEM 状态变量值转换器。
/// </summary>
public static partial class SecsGemVariableValueConverter
{
    /// <summary>
    /// 将状态变量定义转换为 SECS 数据项。
    /// </summary>
    public static SecsItem ToSecsItem(SecsGemVariableDefinition definition)
    {
        // A null definition throws ArgumentNullException; otherwise this is the string overload.
        ArgumentNullException.ThrowIfNull(definition);
        return ToSecsItem(definition.Type, definition.Value);
    }
    /// <summary>
    /// 将 SECS 类型和文本值转换为 SECS 数据项。
    /// </summary>
    public static SecsItem ToSecsItem(string type, string value)
    {
        // A blank type means U4, and names ignore case and surrounding spaces, so " u2 " means U2.
        var kind = string.IsNullOrWhiteSpace(type) ? "U4" : type.Trim().ToUpperInvariant();
        // A null value becomes empty: ASCII then gives an empty string and BIN an empty byte
        // array, while numeric and boolean types throw FormatException.
        var raw = value?.Trim() ?? string.Empty;
        // Numeric and boolean types wrap one value in a single-element array; an unknown kind
        // throws FormatException.
        return kind switch
        {
            "ASCII" or "A" => SecsItem.Ascii(raw),
            "BIN" or "BINARY" or "B" => SecsItem.Binary(ParseBytes(raw)),
            "BOOLEAN" or "BOOL" => SecsItem.Boolean([ParseBoolean(raw)]),
            "I1" => SecsItem.I1([ParseSByte(raw)]),
            "I2" => SecsItem.I2([ParseShort(raw)]),
            "I4" => SecsItem.I4([ParseInt(raw)]),
            "I8" => SecsItem.I8([ParseLong(raw)]),
            "U1" => SecsItem.U1([ParseByte(raw)]),
            "U2" => SecsItem.U2([ParseUShort(raw)]),
            "U4" => SecsItem.U4([ParseUInt(raw)]),
            "U8" => SecsItem.U8([ParseULong(raw)]),
            "F4" => SecsItem.F4([ParseFloat(raw)]),
            "F8" => SecsItem.F8([ParseDouble(raw)]),
            _ => throw new FormatException("不支持的 SECS 变量类型：" + kind)
        };
    }
    /// <summary>
    /// 将 SECS 数据项转换为界面可编辑文本。
    /// </summary>
    public static string ToText(string type, SecsItem item)
    {
        ArgumentNullException.ThrowIfNull(item);
        var kind = string.IsNullOrWhiteSpace(type) ? "U4" : type.Trim().ToUpperInvariant();
        return kind switch
        {
            "ASCII" or "A" => ReadAscii(item),
            "BIN" or "BINARY" or "B" => ReadBinary(item),
            "BOOLEAN" or "BOOL" => ReadBoolean(item),
            "I1" => ReadI1(item),
            "I2" => ReadI2(item),
            "I4" => ReadI4(item),
            "I8" => ReadI8(item),
            "U1" => ReadU1(item),
            "U2" => ReadU2(item),
            "U4" => ReadU4(item),
            "U8" => ReadU8(item),
            "F4" => ReadF4(item),
            "F8" => ReadF8(item),
            _ => throw new FormatException("不支持的 SECS 变量类型：" + kind)
        };
    }
    /// <summary>
    /// 判断数值是否在定义范围内。
    /// </summary>
    public static bool IsWithinRange(string type, string value, string minimumValue, string maximumValue)
    {
        // Checked first, so a blank/blank or 0/0 range accepts any value of any type without
        // parsing it.
        if (IsUnboundedRange(minimumValue, maximumValue))
        {
            return true;
        }
        var kind = string.IsNullOrWhiteSpace(type) ? "U4" : type.Trim().ToUpperInvariant();
        if (kind is "ASCII" or "BIN" or "BINARY" or "BOOLEAN" or "BOOL" or "A" or "B")
        {
            return true;
        }
        // Exponents are allowed; non-numeric text throws FormatException. With min "0" and max
        // "100", "150" fails the max check and "-1e1" fails the min check; a blank bound is
        // skipped, so min "" and max "10" accepts "-5".
        var number = decimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        if (!string.IsNullOrWhiteSpace(minimumValue) && number < decimal.Parse(minimumValue.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture))
        {
            return false;
        }
        if (!string.IsNullOrWhiteSpace(maximumValue) && number > decimal.Parse(maximumValue.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture))
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Both bounds blank, or both parsing to zero, mean no limit; "0" with a blank max is not
    /// unbounded, so only a minimum of zero is enforced.
    /// </summary>
    private static bool IsUnboundedRange(string minimumValue, string maximumValue)
    {
        if (string.IsNullOrWhiteSpace(minimumValue) && string.IsNullOrWhiteSpace(maximumValue))
        {
            return true;
        }
        return decimal.TryParse(minimumValue?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var minimum)
            && decimal.TryParse(maximumValue?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var maximum)
            && minimum == 0m && maximum == 0m;
    }
    /// <summary>
    /// bool.TryParse accepts "true" or "false" in any case; "1" and "0" are the only other accepted
    /// spellings.
    /// </summary>
    private static bool ParseBoolean(string value)
        => bool.TryParse(value, out var result)
            ? result
            : value switch
            {
                "1" => true,
                "0" => false,
                _ => throw new FormatException("无法将 '" + value + "' 转换为 BOOLEAN。")
            };
    private static byte[] ParseBytes(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return Array.Empty<byte>();
        }
        // Hex bytes split on hyphens, spaces or commas: "0A-ff, 10" gives 0x0A, 0xFF, 0x10, while
        // a part above FF such as "1FF" throws OverflowException.
        return value.Split(['-', ' ', ','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(part => byte.Parse(part, NumberStyles.HexNumber, CultureInfo.InvariantCulture))
            .ToArray();
    }
    private static string ReadAscii(SecsItem item)
    {
        EnsureDataType(item, SecsDataType.Ascii);
        return Encoding.ASCII.GetString(item.Data.Span);
    }
    private static string ReadBinary(SecsItem item)
    {
        EnsureDataType(item, SecsDataType.Binary);
        // Gives uppercase hyphen-separated hex such as "0A-FF", which ParseBytes reads back.
        return BitConverter.ToString(item.Data.ToArray());
    }
    private static string ReadBoolean(SecsItem item)
    {
        EnsureDataType(item, SecsDataType.Boolean);
        EnsureLength(item, 1);
        // Any non-zero byte reads as true.
        return item.Data.Span[0] == 0 ? "false" : "true";
    }
    private static string ReadI1(SecsItem item)
    {
        EnsureDataType(item, SecsDataType.I1);
        EnsureLength(item, 1);
        // The byte is reinterpreted as signed, so 0xFF gives "-1".
        return ((sbyte)item.Data.Span[0]).ToString(CultureInfo.InvariantCulture);
    }
    private static string ReadI2(SecsItem item)
    {
        EnsureDataType(item, SecsDataType.I2);
        EnsureLength(item, 2);
        // SECS-II numbers are big-endian: bytes FF FE give -2.
        return BinaryPrimitives.ReadInt16BigEndian(item.Data.Span).ToString(CultureInfo.InvariantCulture);
    }
    private static string ReadI4(SecsItem item)
    {
        EnsureDataType(item, SecsDataType.I4);
        EnsureLength(item, 4);
        return BinaryPrimitives.ReadInt32BigEndian(item.Data.Span).ToString(CultureInfo.InvariantCulture);
    }
    private static string ReadI8(SecsItem item)
    {
        EnsureDataType(item, SecsDataType.I8);
        EnsureLength(item, 8);
        return BinaryPrimitives.ReadInt64BigEndian(item.Data.Span).ToString(CultureInfo.InvariantCulture);
    }
    private static string ReadU1(SecsItem item)
    {
        EnsureDataType(item, SecsDataType.U1);
        EnsureLength(item, 1);
        return item.Data.Span[0].ToString(CultureInfo.InvariantCulture);
    }
    private static string ReadU2(SecsItem item)
    {
        EnsureDataType(item, SecsDataType.U2);
        EnsureLength(item, 2);
        return BinaryPrimitives.ReadUInt16BigEndian(item.Data.Span).ToString(CultureInfo.InvariantCulture);
    }
    private static string ReadU4(SecsItem item)
    {
        EnsureDataType(item, SecsDataType.U4);
        EnsureLength(item, 4);
        return BinaryPrimitives.ReadUInt32BigEndian(item.Data.Span).ToString(CultureInfo.InvariantCulture);
    }
    private static string ReadU8(SecsItem item)
    {
        EnsureDataType(item, SecsDataType.U8);
        EnsureLength(item, 8);
        return BinaryPrimitives.ReadUInt64BigEndian(item.Data.Span).ToString(CultureInfo.InvariantCulture);
    }
    private static string ReadF4(SecsItem item)
    {
        EnsureDataType(item, SecsDataType.F4);
        EnsureLength(item, 4);
        return BinaryPrimitives.ReadSingleBigEndian(item.Data.Span).ToString(CultureInfo.InvariantCulture);
    }
    private static string ReadF8(SecsItem item)
    {
        EnsureDataType(item, SecsDataType.F8);
        EnsureLength(item, 8);
        return BinaryPrimitives.ReadDoubleBigEndian(item.Data.Span).ToString(CultureInfo.InvariantCulture);
    }
    private static void EnsureDataType(SecsItem item, SecsDataType expected)
    {
        // Types must match exactly, so a U2 item is rejected for a U4 variable instead of being
        // widened.
        if (item.DataType != expected)
        {
            throw new FormatException($"期望 SECS 类型 {expected}，实际为 {item.DataType}。");
        }
    }
    private static void EnsureLength(SecsItem item, int expectedLength)
    {
        // Exactly one element is required: a U4 item holding two values (8 bytes) is rejected.
        if (item.Data.Length != expectedLength)
        {
            throw new FormatException($"SECS 数据长度必须为 {expectedLength} 字节。");
        }
    }
    /// <summary>
    /// Integer style allows surrounding whitespace and a leading sign but no decimal point;
    /// out-of-range text such as "300" for U1 or "-1" for an unsigned type throws
    /// OverflowException.
    /// </summary>
    private static sbyte ParseSByte(string value) => sbyte.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
    private static short ParseShort(string value) => short.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
    private static int ParseInt(string value) => int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
    private static long ParseLong(string value) => long.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
    private static byte ParseByte(string value) => byte.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
    private static ushort ParseUShort(string value) => ushort.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
    private static uint ParseUInt(string value) => uint.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
    private static ulong ParseULong(string value) => ulong.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
    /// <summary>
    /// Float style also accepts a decimal point and exponent, such as "1.5e2".
    /// </summary>
    private static float ParseFloat(string value) => float.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
    private static double ParseDouble(string value) => double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
}
