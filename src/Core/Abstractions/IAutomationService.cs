/*
 * Registers connectors, lists them read-only, and looks one up by connector ID.
 */
namespace BRAVANIA.Core.Abstractions;

public interface IAutomationService
{
    IReadOnlyList<IAutomationConnector> Connectors { get; }

    void Register(IAutomationConnector connector);

    IAutomationConnector GetConnector(string connectorId);
}
