/*
 * Base contract extended by the aligner, load-port and robot interfaces. It covers identity,
 * connected and busy flags, and async connect, disconnect, home, stop and error clearing, and it
 * reports faults through an error event.
 */
namespace BRAVANIA.Semi.Devices;

public interface ISemiDevice
{
    string DeviceId { get; }
    string Name { get; }
    bool IsConnected { get; }
    bool IsBusy { get; }

    Task<bool> ConnectAsync(CancellationToken ct = default);
    Task DisconnectAsync(CancellationToken ct = default);
    Task<bool> HomeAsync(CancellationToken ct = default);
    Task StopAsync(CancellationToken ct = default);
    Task<bool> ClearErrorAsync(CancellationToken ct = default);

    event EventHandler<SemiDeviceErrorEventArgs> ErrorOccurred;
}

public sealed class SemiDeviceErrorEventArgs : EventArgs
{
    /// <summary>
    /// ErrorCode defaults to an empty string, so a raiser can report a message without a code.
    /// </summary>
    public SemiDeviceErrorEventArgs(string deviceId, string message, string errorCode = "")
    {
        DeviceId  = deviceId;
        Message   = message;
        ErrorCode = errorCode;
    }
    public string DeviceId  { get; }
    public string Message   { get; }
    public string ErrorCode { get; }
}
