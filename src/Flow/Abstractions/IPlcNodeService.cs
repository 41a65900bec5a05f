/*
 * Named PLC channel access for nodes. Nodes list, connect, disconnect and check channels, and read
 * or write one item as a boxed object rather than as raw bytes.
 */
using System.Threading;
using System.Threading.Tasks;

namespace BRAVANIA.Flow.Abstractions;

public interface IPlcNodeService
{
    IReadOnlyList<PlcChannelDescriptor> GetChannels();
    Task ConnectAsync(string channelName, CancellationToken ct = default);
    Task DisconnectAsync(string channelName, CancellationToken ct = default);
    bool IsConnected(string channelName);
    object? Read(string channelName, PlcReadItemDefinition item);
    void Write(string channelName, PlcWriteItemDefinition item, object? value);
}
