/*
 * Exposes an identity, a domain that the registry groups machines by, a current state typed as
 * object, and a change event.
 */
namespace BRAVANIA.Equipment.StateMachines;

/// <summary>
/// 单个设备状态机对外暴露的最小契约。各驱动的状态机类型必须实现本接口。
/// </summary>
public interface IDeviceStateMachine
{
    string MachineId { get; }

    string Domain { get; }

    string DisplayName { get; }

    object CurrentState { get; }

    event EventHandler<MachineStateChangedArgs>? Changed;
}
