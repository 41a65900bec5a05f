/*
 * Checks the checksum, byte-conversion and frame-parser helpers against fixed inputs with known
 * results.
 */
using System.Text;
using BRAVANIA.Communication.Protocol;

namespace BRAVANIA.Tests.Communication;

public class ProtocolHelperTests
{
    private static readonly byte[] Check = "123456789"u8.ToArray();

    [Fact]
    public void ChecksumsAndConversionsGiveKnownValues()
    {
        // The nine ASCII digits are a common check input for CRC variants, and each helper must
        // give the value shown.
        Assert.Equal(0x4B37, ChecksumCalculator.CalculateCrc16Modbus(Check));
        Assert.Equal(0x29B1, ChecksumCalculator.CalculateCrc16Ccitt(Check));
        Assert.Equal(0xF4, ChecksumCalculator.CalculateCrc8(Check));
        Assert.Equal(0x0A84, ChecksumCalculator.CalculateCrc16Modbus([0x01, 0x03, 0x00, 0x00, 0x00, 0x01]));
        // 0xFF + 0x02 = 0x101, so the sum keeps only its low byte.
        Assert.Equal(0x01, ChecksumCalculator.CalculateSum([0xFF, 0x02]));

        Assert.Equal("01 AB", DataConverter.BytesToHex([0x01, 0xAB]));
        // Dashes and colons both act as separators, and lower-case hex is accepted.
        Assert.Equal(new byte[] { 0x01, 0xAB, 0xFF }, DataConverter.HexToBytes("01-ab:FF"));
        // With the flag set the bytes are read big-endian: 0x00000102 = 258.
        Assert.Equal(258, DataConverter.BytesToInt32([0, 0, 1, 2], 0, true));
        // Without a flag the output is little-endian, low byte first.
        Assert.Equal(new byte[] { 0x34, 0x12 }, DataConverter.Int16ToBytes(0x1234));
    }

    [Fact]
    public void FrameParsersCutFramesAndWaitForIncompleteOnes()
    {
        // The consumed count includes the delimiter but not the trailing C, which stays for the
        // next frame.
        AssertFrame(new DelimiterFrameParser("\r\n"), "AB\r\nC"u8.ToArray(), "AB", 4);
        // The two bytes before the header are skipped but still counted in consumed, and the data
        // excludes header and trailer.
        AssertFrame(new HeaderTrailerFrameParser([0x02], [0x03]), [0xFF, 0xFF, 0x02, 0x41, 0x42, 0x43, 0x03], "ABC", 7);
        // The 2-byte prefix 05 00 is read low byte first as length 5, so 2 + 5 = 7 bytes are
        // consumed.
        AssertFrame(new LengthPrefixFrameParser(2), [0x05, 0x00, .. "hello"u8], "hello", 7);

        // Only 4 of the 5 announced bytes are present, so the parser fails and consumes nothing.
        Assert.False(new LengthPrefixFrameParser(2).TryParse([0x05, 0x00, .. "hell"u8], out _, out var consumed));
        Assert.Equal(0, consumed);
        Assert.False(new HeaderTrailerFrameParser([0x02], [0x03]).TryParse([0x02, 0x41, 0x42], out _, out _));
    }

    private static void AssertFrame(FrameParserBase parser, byte[] buffer, string data, int consumed)
    {
        Assert.True(parser.TryParse(buffer, out var frame, out var used));
        Assert.Equal(data, Encoding.ASCII.GetString(frame!.Data!));
        Assert.Equal(consumed, used);
    }
}
