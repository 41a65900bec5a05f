// Stand-in for HslCommunication.Profinet.Keyence.KeyenceMcNet (the HslCommunication library is not served):
// a simulated PLC with its memory in process, no network.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.Keyence;

public class KeyenceMcNet : DeviceTcpNet
{
    public KeyenceMcNet(string ipAddress, int port) : base(ipAddress, port)
    {
    }
}
