// Stand-in for HslCommunication.Profinet.Omron.OmronCipNet (the HslCommunication library is not served):
// a simulated PLC with its memory in process, no network.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.Omron;

public class OmronCipNet : DeviceTcpNet
{
    public OmronCipNet(string ipAddress, int port) : base(ipAddress, port)
    {
    }
}
