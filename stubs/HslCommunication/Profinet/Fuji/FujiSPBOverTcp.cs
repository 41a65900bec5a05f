// Stand-in for HslCommunication.Profinet.Fuji.FujiSPBOverTcp (the HslCommunication library is not served):
// a simulated PLC with its memory in process, no network.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.Fuji;

public class FujiSPBOverTcp : DeviceTcpNet
{
    public FujiSPBOverTcp(string ipAddress, int port) : base(ipAddress, port)
    {
    }

    public byte Station { get; set; }
}
