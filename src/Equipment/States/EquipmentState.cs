/*
 * Lifecycle states tracked by the state machines of equipment, stations and modules.
 */
namespace BRAVANIA.Equipment.States;

public enum EquipmentState
{
    Offline,

    Initializing,

    Idle,

    Running,

    Paused,

    Aborted,

    Resetting
}
