// Stand-in for HslCommunication.Profinet.XINJE.XinJESeries (the HslCommunication library is not served).
namespace HslCommunication.Profinet.XINJE;

public enum XinJESeries
{
    XC,
    XD
}
