/*
 * Converts between byte arrays and hex text, strings and fixed-size numbers. Null or empty input
 * gives an empty result for the text helpers, while the number readers throw when the array is too
 * short for offset plus width. The bigEndian flag reverses bytes only when the machine is
 * little-endian, so the flag always means "wire order is big-endian" whatever the host.
 */
using System.Buffers;
using System.Text;

namespace BRAVANIA.Communication.Protocol;

/// <summary>
/// 数据转换工具
/// </summary>
public static class DataConverter
{
    public static string BytesToHex(byte[] bytes, string separator = " ")
    {
        if (bytes == null || bytes.Length == 0)
            return string.Empty;

        // Each byte becomes two uppercase hex digits: {0x0A, 0xFF} with the default separator
        // gives "0A FF".
        return string.Join(separator, Array.ConvertAll(bytes, b => b.ToString("X2")));
    }

    public static byte[] HexToBytes(string hex)
    {
        if (string.IsNullOrWhiteSpace(hex))
            return Array.Empty<byte>();

        // Spaces, dashes and colons are removed first, so "0A-1B", "0A 1B" and "0A:1B" all give
        // {0x0A, 0x1B}. Any other non-hex character makes Convert.ToByte throw a FormatException.
        hex = hex.Replace(" ", "").Replace("-", "").Replace(":", "");
        if (hex.Length % 2 != 0)
            throw new ArgumentException("十六进制字符串长度必须为偶数", nameof(hex));

        var bytes = new byte[hex.Length / 2];
        for (int i = 0; i < bytes.Length; i++)
            bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);

        return bytes;
    }

    public static byte[] StringToBytes(string str, Encoding? encoding = null)
    {
        if (string.IsNullOrEmpty(str))
            return Array.Empty<byte>();

        // UTF-8 is the default in both directions, so a round trip through StringToBytes and
        // BytesToString with no encoding keeps non-ASCII text.
        encoding ??= Encoding.UTF8;
        return encoding.GetBytes(str);
    }

    public static string BytesToString(byte[] bytes, Encoding? encoding = null)
    {
        if (bytes == null || bytes.Length == 0)
            return string.Empty;

        encoding ??= Encoding.UTF8;
        return encoding.GetString(bytes);
    }

    public static byte[] Int16ToBytes(short value, bool bigEndian = false)
    {
        var bytes = BitConverter.GetBytes(value);
        if (bigEndian && BitConverter.IsLittleEndian)
            Array.Reverse(bytes);
        return bytes;
    }

    public static short BytesToInt16(byte[] bytes, int offset = 0, bool bigEndian = false)
    {
        if (bytes == null || bytes.Length < offset + 2)
            throw new ArgumentException("字节数组长度不足");

        if (bigEndian && BitConverter.IsLittleEndian)
            return BitConverter.ToInt16(new byte[] { bytes[offset + 1], bytes[offset] }, 0);
        return BitConverter.ToInt16(bytes, offset);
    }

    public static byte[] Int32ToBytes(int value, bool bigEndian = false)
    {
        var bytes = BitConverter.GetBytes(value);
        if (bigEndian && BitConverter.IsLittleEndian)
            Array.Reverse(bytes);
        return bytes;
    }

    public static int BytesToInt32(byte[] bytes, int offset = 0, bool bigEndian = false)
    {
        if (bytes == null || bytes.Length < offset + 4)
            throw new ArgumentException("字节数组长度不足");

        if (bigEndian && BitConverter.IsLittleEndian)
        {
            var temp = new byte[4];
            // The four bytes are copied in reverse into a scratch array, so the caller's array
            // stays as it was: {0x00, 0x00, 0x01, 0x00} big-endian reads as 256.
            for (int i = 0; i < 4; i++)
                temp[i] = bytes[offset + 3 - i];
            return BitConverter.ToInt32(temp, 0);
        }
        return BitConverter.ToInt32(bytes, offset);
    }

    public static byte[] FloatToBytes(float value, bool bigEndian = false)
    {
        var bytes = BitConverter.GetBytes(value);
        if (bigEndian && BitConverter.IsLittleEndian)
            Array.Reverse(bytes);
        return bytes;
    }

    public static float BytesToFloat(byte[] bytes, int offset = 0, bool bigEndian = false)
    {
        if (bytes == null || bytes.Length < offset + 4)
            throw new ArgumentException("字节数组长度不足");

        if (bigEndian && BitConverter.IsLittleEndian)
        {
            var temp = new byte[4];
            // Same reversal as BytesToInt32, then read as an IEEE 754 single; big-endian {0x3F,
            // 0x80, 0x00, 0x00} gives 1.0f.
            for (int i = 0; i < 4; i++)
                temp[i] = bytes[offset + 3 - i];
            return BitConverter.ToSingle(temp, 0);
        }
        return BitConverter.ToSingle(bytes, offset);
    }
}
