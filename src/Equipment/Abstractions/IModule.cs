/*
 * Contract for a module: its identity, its components, the station that owns it and its own
 * EquipmentState machine.
 */
using BRAVANIA.Equipment.StateMachines;
using BRAVANIA.Equipment.States;

namespace BRAVANIA.Equipment.Abstractions;

public interface IModule
{
    string Id { get; }
    string Name { get; }

    IReadOnlyList<IComponent> Components { get; }

    IStation Station { get; }

    IStateMachine<EquipmentState> StateMachine { get; }
}
