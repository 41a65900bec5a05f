// Stand-in for HslCommunication.Profinet.Omron.OmronPlcType (the HslCommunication library is not served).
namespace HslCommunication.Profinet.Omron;

public enum OmronPlcType
{
    CSCJ,
    CV
}
