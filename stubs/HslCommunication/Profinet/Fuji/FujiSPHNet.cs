// Stand-in for HslCommunication.Profinet.Fuji.FujiSPHNet (the HslCommunication library is not served):
// a simulated PLC with its memory in process, no network.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.Fuji;

public class FujiSPHNet : DeviceTcpNet
{
    public FujiSPHNet(string ipAddress, int port) : base(ipAddress, port)
    {
    }

    public byte ConnectionID { get; set; }
}
