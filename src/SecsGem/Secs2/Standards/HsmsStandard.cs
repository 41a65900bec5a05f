/*
 * HSMS constants: a 10-byte header, and one byte sharing the wait bit (0x80) with a 7-bit stream.
 */
namespace BRAVANIA.SecsGem.Secs2.Standards;

public static class HsmsStandard
{
    public const int HeaderLength = 10;
    public const byte DataMessagePType = 0;
    public const byte ControlMessageStream = 0;
    public const byte ControlMessageFunction = 0;
    public const byte WaitBitMask = 0x80;
    public const byte StreamMask = 0x7F;
    public const byte MaxStream = 127;
}
