/*
 * Static helpers that fold a byte span into a check value: an 8-bit wrapping sum, an XOR, a
 * bitwise CRC-8 and two bitwise CRC-16 forms. The Verify methods just recompute and compare. On an
 * empty span the sum, XOR and CRC-8 give 0, while each CRC-16 returns its starting value.
 */
namespace BRAVANIA.Communication.Protocol;

/// <summary>
/// 校验和计算器
/// </summary>
public static class ChecksumCalculator
{
    public static byte CalculateSum(ReadOnlySpan<byte> data)
    {
        byte checksum = 0;
        // The byte addition wraps modulo 256: {0xFF, 0x02} gives 0x01.
        foreach (var b in data)
            checksum += b;
        return checksum;
    }

    public static byte CalculateXor(ReadOnlySpan<byte> data)
    {
        byte checksum = 0;
        foreach (var b in data)
            checksum ^= b;
        return checksum;
    }

    /// <summary>
    /// Shifts most significant bit first from a zero start, with no final XOR; the polynomial can
    /// be swapped per call.
    /// </summary>
    public static byte CalculateCrc8(ReadOnlySpan<byte> data, byte polynomial = 0x07)
    {
        byte crc = 0;
        foreach (var b in data)
        {
            crc ^= b;
            for (int i = 0; i < 8; i++)
            {
                if ((crc & 0x80) != 0)
                    crc = (byte)((crc << 1) ^ polynomial);
                else
                    crc <<= 1;
            }
        }
        return crc;
    }

    public static ushort CalculateCrc16Modbus(ReadOnlySpan<byte> data)
    {
        // The CRC-16/Modbus form starts at 0xFFFF and shifts right using 0xA001, the bit-reversed
        // form of 0x8005. The ushort is returned as computed; which byte goes first on the wire is
        // up to the caller.
        ushort crc = 0xFFFF;
        foreach (var b in data)
        {
            crc ^= b;
            for (int i = 0; i < 8; i++)
            {
                if ((crc & 0x0001) != 0)
                    crc = (ushort)((crc >> 1) ^ 0xA001);
                else
                    crc >>= 1;
            }
        }
        return crc;
    }

    public static ushort CalculateCrc16Ccitt(ReadOnlySpan<byte> data, ushort initial = 0xFFFF)
    {
        ushort crc = initial;
        foreach (var b in data)
        {
            // Each byte enters the high half of the register because this variant shifts left,
            // most significant bit first, with polynomial 0x1021.
            crc ^= (ushort)(b << 8);
            for (int i = 0; i < 8; i++)
            {
                if ((crc & 0x8000) != 0)
                    crc = (ushort)((crc << 1) ^ 0x1021);
                else
                    crc <<= 1;
            }
        }
        return crc;
    }

    public static bool VerifySum(ReadOnlySpan<byte> data, byte expectedChecksum)
        => CalculateSum(data) == expectedChecksum;

    public static bool VerifyXor(ReadOnlySpan<byte> data, byte expectedChecksum)
        => CalculateXor(data) == expectedChecksum;

    public static bool VerifyCrc16Modbus(ReadOnlySpan<byte> data, ushort expectedCrc)
        => CalculateCrc16Modbus(data) == expectedCrc;
}
