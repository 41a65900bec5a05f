// Stand-in for HslCommunication.Profinet.Melsec.MelsecA1ENet (the HslCommunication library is not served):
// a simulated PLC with its memory in process, no network.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.Melsec;

public class MelsecA1ENet : DeviceTcpNet
{
    public MelsecA1ENet(string ipAddress, int port) : base(ipAddress, port)
    {
    }

    public byte PLCNumber { get; set; }
}
