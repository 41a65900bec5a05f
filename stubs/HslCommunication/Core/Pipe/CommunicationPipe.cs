// Stand-in for HslCommunication.Core.Pipe.CommunicationPipe (the HslCommunication library is not served).
namespace HslCommunication.Core.Pipe;

/// <summary>The in-process connection of a <see cref="Device.DeviceTcpNet"/>; it fails only once closed.</summary>
public class CommunicationPipe
{
    private volatile bool _closed;

    public bool IsConnectError() => _closed;

    public void Close() => _closed = true;
}
