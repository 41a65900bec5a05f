/*
 * Contract for an action that carries out an emergency stop asynchronously and can be cancelled.
 */
namespace BRAVANIA.Equipment.Abstractions;

public interface IEmergencyStopActuator
{
    Task ExecuteAsync(CancellationToken cancellationToken = default);
}
