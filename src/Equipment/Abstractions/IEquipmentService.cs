/*
 * Contract for the service that holds the current equipment and drives its lifecycle. Initialize,
 * reload, start, stop, go-online, pause and reset are asynchronous and cancellable. Faults and
 * emergency stops are reported synchronously, an emergency stop optionally for one station, and a
 * safety check result is applied asynchronously.
 */
namespace BRAVANIA.Equipment.Abstractions;

public interface IEquipmentService
{
    IEquipment Current { get; }

    Task InitializeAsync(CancellationToken cancellationToken);

    Task ReloadAsync(CancellationToken cancellationToken);

    Task StartAsync(CancellationToken cancellationToken);

    Task StopAsync(CancellationToken cancellationToken);

    Task GoOnlineAsync(CancellationToken cancellationToken);

    Task PauseAsync(CancellationToken cancellationToken);

    Task ResetAsync(CancellationToken cancellationToken);

    void ReportFault(string stationKey, BRAVANIA.Equipment.States.AbortReason reason);

    void ReportEmergencyStop(string? stationKey = null);

    Task ApplySafetyViolationAsync(BRAVANIA.Core.Models.SafetyCheckResult result, CancellationToken cancellationToken = default);
}
