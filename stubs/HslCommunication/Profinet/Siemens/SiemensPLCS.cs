// Stand-in for HslCommunication.Profinet.Siemens.SiemensPLCS (the HslCommunication library is not served).
namespace HslCommunication.Profinet.Siemens;

public enum SiemensPLCS
{
    S200,
    S200Smart,
    S300,
    S400,
    S1200,
    S1500
}
