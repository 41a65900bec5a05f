// Stand-in for HslCommunication.Core.DataFormat (the HslCommunication library is not served).
namespace HslCommunication.Core;

/// <summary>
/// Order of the four bytes of a 32-bit value on the wire, A being the most significant byte.
/// </summary>
public enum DataFormat
{
    ABCD,
    BADC,
    CDAB,
    DCBA
}
