/*
 * Contract for a station: its key and identity, its modules and flow references, its optional
 * owning equipment (nullable) and its state machine.
 */
using BRAVANIA.Equipment.Models;
using BRAVANIA.Equipment.StateMachines;
using BRAVANIA.Equipment.States;

namespace BRAVANIA.Equipment.Abstractions;

public interface IStation
{
    string Id { get; }
    string Key { get; }
    string Name { get; }

    IReadOnlyList<IModule> Modules { get; }
    IReadOnlyList<FlowRef> FlowRefs { get; }

    IEquipment? Equipment { get; }

    IStateMachine<EquipmentState> StateMachine { get; }
}
