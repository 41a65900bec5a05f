// Stand-in for HslCommunication.Profinet.Melsec.MelsecMcAsciiNet (the HslCommunication library is not served):
// a simulated PLC with its memory in process, no network.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.Melsec;

public class MelsecMcAsciiNet : DeviceTcpNet
{
    public MelsecMcAsciiNet(string ipAddress, int port) : base(ipAddress, port)
    {
    }

    public ushort TargetIOStation { get; set; }
}
