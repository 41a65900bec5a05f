// Stand-in for HslCommunication.Profinet.Delta.DeltaTcpNet (the HslCommunication library is not served):
// a simulated PLC with its memory in process, no network.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.Delta;

public class DeltaTcpNet : DeviceTcpNet
{
    public DeltaTcpNet(string ipAddress, int port, byte station) : base(ipAddress, port)
    {
    }
}
