// Stand-in for HslCommunication.Profinet.Siemens.SiemensS7Net (the HslCommunication library is not served):
// a simulated PLC with its memory in process, no network.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.Siemens;

public class SiemensS7Net : DeviceTcpNet
{
    public SiemensS7Net(SiemensPLCS siemens, string ipAddress) : base(ipAddress, 102)
    {
    }

    public byte Rack { get; set; }
    public byte Slot { get; set; }
}
