/*
 * Contract for named communication channels: nodes list channels, connect, disconnect and check
 * them, and read or write raw bytes by channel name. An item definition describes what is read or
 * written.
 */
using System.Threading;
using System.Threading.Tasks;

namespace BRAVANIA.Flow.Abstractions;

public interface ICommNodeService
{
    IReadOnlyList<CommChannelDescriptor> GetChannels();
    Task ConnectAsync(string channelName, CancellationToken ct = default);
    Task DisconnectAsync(string channelName, CancellationToken ct = default);
    bool IsConnected(string channelName);
    byte[] Read(string channelName, CommReadItemDefinition item);
    byte[] Read(string channelName, CommReadItemDefinition item, CancellationToken ct);
    /// <summary>
    /// These overloads add optional start and end delimiter strings, a loop-wait flag and a timeout
    /// in milliseconds. How they shape the returned bytes is up to the implementation.
    /// </summary>
    byte[] Read(string channelName, CommReadItemDefinition item, string? startDelimiter, string? endDelimiter, bool loopWait, int timeoutMs);
    byte[] Read(string channelName, CommReadItemDefinition item, string? startDelimiter, string? endDelimiter, bool loopWait, int timeoutMs, CancellationToken ct);
    void Write(string channelName, CommWriteItemDefinition item, byte[] value);
    void Write(string channelName, CommWriteItemDefinition item, byte[] value, CancellationToken ct);
}
