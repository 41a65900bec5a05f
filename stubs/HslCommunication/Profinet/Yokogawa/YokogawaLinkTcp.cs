// Stand-in for HslCommunication.Profinet.Yokogawa.YokogawaLinkTcp (the HslCommunication library is not served):
// a simulated PLC with its memory in process, no network.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.Yokogawa;

public class YokogawaLinkTcp : DeviceTcpNet
{
    public YokogawaLinkTcp(string ipAddress, int port) : base(ipAddress, port)
    {
    }

    public byte CpuNumber { get; set; }
}
