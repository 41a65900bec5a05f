// Stand-in for HslCommunication.Profinet.Panasonic.PanasonicMcNet (the HslCommunication library is not served):
// a simulated PLC with its memory in process, no network.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.Panasonic;

public class PanasonicMcNet : DeviceTcpNet
{
    public PanasonicMcNet(string ipAddress, int port) : base(ipAddress, port)
    {
    }
}
