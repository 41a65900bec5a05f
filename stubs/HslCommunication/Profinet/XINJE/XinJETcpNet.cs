// Stand-in for HslCommunication.Profinet.XINJE.XinJETcpNet (the HslCommunication library is not served):
// a simulated PLC with its memory in process, no network.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.XINJE;

public class XinJETcpNet : DeviceTcpNet
{
    public XinJETcpNet(XinJESeries series, string ipAddress, int port, byte station) : base(ipAddress, port)
    {
    }
}
