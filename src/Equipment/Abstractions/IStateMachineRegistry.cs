/*
 * Contract for registering, removing and finding device state machines by id, and for listing them
 * by domain or all together. Find returns null when there is no match.
 */
using BRAVANIA.Equipment.StateMachines;

namespace BRAVANIA.Equipment.Abstractions;

public interface IStateMachineRegistry
{
    void Register(IDeviceStateMachine machine);

    bool Unregister(string machineId);

    IDeviceStateMachine? Find(string machineId);

    IEnumerable<IDeviceStateMachine> GetByDomain(string domain);

    IEnumerable<IDeviceStateMachine> All { get; }
}
