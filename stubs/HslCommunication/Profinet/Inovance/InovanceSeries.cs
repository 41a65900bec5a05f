// Stand-in for HslCommunication.Profinet.Inovance.InovanceSeries (the HslCommunication library is not served).
namespace HslCommunication.Profinet.Inovance;

public enum InovanceSeries
{
    AM,
    H3U
}
