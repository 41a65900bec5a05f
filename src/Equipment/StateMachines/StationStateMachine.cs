/*
 * Station-level machine with the same default transition table as the equipment machine, starting
 * Offline by default.
 */
using BRAVANIA.Equipment.States;

namespace BRAVANIA.Equipment.StateMachines;

/// <summary>
/// 工位级状态机。复用与设备级相同的转移规则。
/// </summary>
public sealed class StationStateMachine : StateMachine<EquipmentState>
{
    public StationStateMachine(EquipmentState initialState = EquipmentState.Offline)
        : base(initialState)
    {
        EquipmentStateMachineConfig.Apply(this);
    }
}
