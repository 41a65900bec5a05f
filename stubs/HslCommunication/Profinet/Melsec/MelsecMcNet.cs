// Stand-in for HslCommunication.Profinet.Melsec.MelsecMcNet (the HslCommunication library is not served):
// a simulated PLC with its memory in process, no network.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.Melsec;

public class MelsecMcNet : DeviceTcpNet
{
    public MelsecMcNet(string ipAddress, int port) : base(ipAddress, port)
    {
    }

    public ushort TargetIOStation { get; set; }
}
