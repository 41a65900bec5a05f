/*
 * Contract for a byte-level communication service that offers two ways of addressing a channel.
 * The parameterless connect, send and receive members act on a default channel. Named channels
 * have definitions that can be listed, upserted, removed, loaded and saved. Named channels are
 * connected with an explicit connection string, then read and written either as raw bytes or
 * through Modbus addresses with typed conversion by a data type string. One event reports
 * connection changes, carrying the channel name and its new state.
 */
namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 通信服务接口，支持默认通道与按名称管理的多通道。
/// </summary>
public interface ICommService
{
    Task<bool> ConnectAsync(CancellationToken ct = default);
    Task DisconnectAsync(CancellationToken ct = default);
    bool IsConnected { get; }
    string DefaultChannelName { get; }
    Task<int> SendAsync(byte[] data, CancellationToken ct = default);
    Task<byte[]> ReceiveAsync(int length, CancellationToken ct = default);
    /// <summary>
    /// Pairs one send with a receive of expectedLength bytes for a request/response exchange, in a
    /// single call.
    /// </summary>
    Task<byte[]> SendAndReceiveAsync(byte[] request, int expectedLength, CancellationToken ct = default);
    string Name { get; }

    event Action<byte[]> DataReceived;
    event Action<CommChannelConnectionChangedEventArgs> ConnectionStateChanged;

    IReadOnlyList<CommChannelDefinition> GetChannelDefinitions();
    void UpsertChannelDefinition(CommChannelDefinition definition);
    Task<bool> RemoveChannelDefinitionAsync(string name, CancellationToken ct = default);
    Task LoadChannelDefinitionsAsync(CancellationToken ct = default);
    Task SaveChannelDefinitionsAsync(CancellationToken ct = default);

    /// <summary>
    /// Unlike the parameterless ConnectAsync, this overload returns no success flag; the state of a
    /// named channel is read back through IsChannelConnected.
    /// </summary>
    Task ConnectAsync(string name, string connectionString, CancellationToken ct = default);
    Task DisconnectAsync(string name, CancellationToken ct = default);
    Task SendAsync(string name, byte[] data, CancellationToken ct = default);
    Task<byte[]> ReceiveAsync(string name, CancellationToken ct = default);
    Task<byte[]> ListenAsync(string name, CancellationToken ct = default);

    byte[] ReadModbus(string name, string address, int length);
    object ReadModbusTyped(string name, string address, string dataType, int length);
    void WriteModbus(string name, string address, byte[] value);
    void WriteModbusTyped(string name, string address, string dataType, object rawValue);
    bool IsChannelConnected(string name);
}
