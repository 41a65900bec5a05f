/*
 * Equipment-level state machine that starts Offline unless told otherwise and loads the shared
 * default transition table.
 */
using BRAVANIA.Equipment.States;

namespace BRAVANIA.Equipment.StateMachines;

/// <summary>
/// 设备级状态机。基于基线 <see cref="StateMachine{EquipmentState}"/>，按设备状态语义配置转移。
/// </summary>
public sealed class EquipmentStateMachine : StateMachine<EquipmentState>
{
    public EquipmentStateMachine(EquipmentState initialState = EquipmentState.Offline)
        : base(initialState)
    {
        EquipmentStateMachineConfig.Apply(this);
    }
}
