// Stand-in for HslCommunication.Profinet.LSIS.LSFastEnet (the HslCommunication library is not served):
// a simulated PLC with its memory in process, no network.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.LSIS;

public class LSFastEnet : DeviceTcpNet
{
    public LSFastEnet(string ipAddress, int port) : base(ipAddress, port)
    {
    }

    public string SetCpuType { get; set; } = string.Empty;
    public byte SlotNo { get; set; }
}
