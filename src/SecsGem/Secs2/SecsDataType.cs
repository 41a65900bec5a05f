/*
 * SECS-II item format codes; each keeps its two low bits clear, where SECS-II stores the
 * length-byte count.
 */
namespace BRAVANIA.SecsGem.Secs2;

public enum SecsDataType : byte
{
    List = 0x00,
    Binary = 0x20,
    Boolean = 0x24,
    Ascii = 0x40,
    I8 = 0x60,
    I1 = 0x64,
    I2 = 0x68,
    I4 = 0x70,
    F8 = 0x80,
    F4 = 0x90,
    U8 = 0xA0,
    U1 = 0xA4,
    U2 = 0xA8,
    U4 = 0xB0
}
