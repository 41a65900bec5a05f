// Stand-in for HslCommunication.Profinet.Inovance.InovanceTcpNet (the HslCommunication library is not served):
// a simulated PLC with its memory in process, no network.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.Inovance;

public class InovanceTcpNet : DeviceTcpNet
{
    public InovanceTcpNet(InovanceSeries series, string ipAddress, int port, byte station) : base(ipAddress, port)
    {
    }
}
