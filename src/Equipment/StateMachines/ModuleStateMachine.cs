/*
 * Module-level machine with the same default transition table as the equipment machine, starting
 * Offline by default.
 */
using BRAVANIA.Equipment.States;

namespace BRAVANIA.Equipment.StateMachines;

/// <summary>
/// 模组级状态机。复用与设备级相同的转移规则。
/// </summary>
public sealed class ModuleStateMachine : StateMachine<EquipmentState>
{
    public ModuleStateMachine(EquipmentState initialState = EquipmentState.Offline)
        : base(initialState)
    {
        EquipmentStateMachineConfig.Apply(this);
    }
}
