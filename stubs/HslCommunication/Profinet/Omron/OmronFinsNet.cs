// Stand-in for HslCommunication.Profinet.Omron.OmronFinsNet (the HslCommunication library is not served):
// a simulated PLC with its memory in process, no network.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.Omron;

public class OmronFinsNet : DeviceTcpNet
{
    public OmronFinsNet(string ipAddress, int port) : base(ipAddress, port)
    {
    }

    public OmronPlcType PlcType { get; set; }
}
