/*
 * Carries one state change of a DeviceStateMachine. States are typed as object so that machines
 * with any enum type share one event signature.
 */
namespace BRAVANIA.Equipment.StateMachines;

/// <summary>状态变化事件参数。</summary>
public sealed class MachineStateChangedArgs : EventArgs
{
    public MachineStateChangedArgs(string machineId, string domain, object oldState, object newState, string trigger)
    {
        MachineId = machineId;
        Domain = domain;
        OldState = oldState;
        NewState = newState;
        Trigger = trigger;
    }

    /// <inheritdoc cref="IDeviceStateMachine.MachineId" />
    public string MachineId { get; }

    /// <inheritdoc cref="IDeviceStateMachine.Domain" />
    public string Domain { get; }

    /// <summary>
    /// DeviceStateMachine.Fire fills OldState and NewState with its boxed enum values.
    /// </summary>
    public object OldState { get; }

    public object NewState { get; }

    /// <summary>触发状态变化的触发器名称。</summary>
    public string Trigger { get; }
}
