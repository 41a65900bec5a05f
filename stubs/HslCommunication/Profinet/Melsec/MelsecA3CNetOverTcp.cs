// Stand-in for HslCommunication.Profinet.Melsec.MelsecA3CNetOverTcp (the HslCommunication library is not served):
// a simulated PLC with its memory in process, no network.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.Melsec;

public class MelsecA3CNetOverTcp : DeviceTcpNet
{
    public MelsecA3CNetOverTcp(string ipAddress, int port) : base(ipAddress, port)
    {
    }

    public byte Station { get; set; }
}
