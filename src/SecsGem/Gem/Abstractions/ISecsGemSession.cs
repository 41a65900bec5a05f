/*
 * Declares an asynchronously disposable session that exposes connection state, control mode,
 * endpoints and a diagnostics event, and sends messages either without waiting or waiting for a
 * reply.
 */
using BRAVANIA.SecsGem.Gem.Models;
using BRAVANIA.SecsGem.Hsms;
using BRAVANIA.SecsGem.Secs2;

namespace BRAVANIA.SecsGem.Gem.Abstractions;

public interface ISecsGemSession : IAsyncDisposable
{
    event Action<SecsGemDiagnosticEvent>? DiagnosticReceived;
    bool IsConnected { get; }
    HsmsConnectionState State { get; }
    GemControlMode ControlMode { get; }
    bool IsActive { get; }
    string Host { get; }
    int Port { get; }
    ushort DeviceId { get; }
    TimeSpan ReplyTimeout { get; }
    string LocalEndpoint { get; }
    string LocalAddressHint { get; }
    string RemoteEndpoint { get; }

    uint NextSystemBytes();
    /// <summary>
    /// The detail argument defaults to an empty string, so callers may pass only level, direction
    /// and message.
    /// </summary>
    void RaiseDiagnostic(SecsGemDiagnosticLevel level, SecsGemDiagnosticDirection direction, string message, string detail = "");
    void SetControlMode(GemControlMode mode);
    Task SendLinktestAsync(CancellationToken ct = default);
    Task ConnectAsync(CancellationToken ct = default);
    Task DisconnectAsync(CancellationToken ct = default);
    /// <summary>
    /// The timeout is passed on each call, separately from the ReplyTimeout property, and the reply
    /// type is nullable.
    /// </summary>
    Task<SecsMessage?> SendAndWaitReplyAsync(SecsMessage message, TimeSpan timeout, CancellationToken ct = default);
    Task SendAsync(SecsMessage message, CancellationToken ct = default);
}
