/*
 * Contract for an emergency-stop flag that Activate sets, Reset clears and IsActive reads.
 */
namespace BRAVANIA.Equipment.Abstractions;

public interface IEmergencyStopLatch
{
    bool IsActive { get; }

    void Activate();

    void Reset();
}
