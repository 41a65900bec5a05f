/*
 * Describes an identified automation endpoint whose connection is opened and closed
 * asynchronously, with cancellation.
 */
namespace BRAVANIA.Core.Abstractions;

public interface IAutomationConnector
{
    string ConnectorId { get; }

    string DisplayName { get; }

    bool IsConnected { get; }

    Task ConnectAsync(CancellationToken ct = default);

    Task DisconnectAsync(CancellationToken ct = default);
}
