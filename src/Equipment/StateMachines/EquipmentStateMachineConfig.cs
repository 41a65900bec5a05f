/*
 * Fills a string-triggered StateMachine of EquipmentState with the default table shared by the
 * equipment, module and station machines. Offline leads through Initializing to Idle, and Idle,
 * Running and Paused cycle through start, pause, resume and complete. Aborted recovers only
 * through Resetting. Fault and EmergencyStop lead to Aborted from every state except Offline and
 * Aborted, and Stop leads to Offline from every state except Offline.
 */
using BRAVANIA.Equipment.States;

namespace BRAVANIA.Equipment.StateMachines;

/// <summary>设备级状态机转移表配置（默认规则集）。</summary>
public static class EquipmentStateMachineConfig
{
    /// <summary>为指定状态机注入默认转移表。</summary>
    public static void Apply(StateMachine<EquipmentState> machine)
    {
        // 初始化
        machine.Configure(EquipmentState.Offline, Triggers.Initialize, EquipmentState.Initializing);
        // Initialization ends in Idle on success and in Aborted on failure, fault or emergency
        // stop; Stop cancels it back to Offline.
        machine.Configure(EquipmentState.Initializing, Triggers.InitializeSuccess, EquipmentState.Idle);
        machine.Configure(EquipmentState.Initializing, Triggers.InitializeFail, EquipmentState.Aborted);
        machine.Configure(EquipmentState.Initializing, Triggers.Stop, EquipmentState.Offline);
        machine.Configure(EquipmentState.Initializing, Triggers.Fault, EquipmentState.Aborted);
        machine.Configure(EquipmentState.Initializing, Triggers.EmergencyStop, EquipmentState.Aborted);

        // 主状态内部
        machine.Configure(EquipmentState.Idle, Triggers.Start, EquipmentState.Running);
        machine.Configure(EquipmentState.Idle, Triggers.Fault, EquipmentState.Aborted);
        machine.Configure(EquipmentState.Idle, Triggers.EmergencyStop, EquipmentState.Aborted);
        machine.Configure(EquipmentState.Idle, Triggers.Stop, EquipmentState.Offline);

        // Complete ends a run back in Idle, ready for another Start.
        machine.Configure(EquipmentState.Running, Triggers.Complete, EquipmentState.Idle);
        machine.Configure(EquipmentState.Running, Triggers.Pause, EquipmentState.Paused);
        machine.Configure(EquipmentState.Running, Triggers.Fault, EquipmentState.Aborted);
        machine.Configure(EquipmentState.Running, Triggers.EmergencyStop, EquipmentState.Aborted);
        machine.Configure(EquipmentState.Running, Triggers.Stop, EquipmentState.Offline);

        machine.Configure(EquipmentState.Paused, Triggers.Resume, EquipmentState.Running);
        machine.Configure(EquipmentState.Paused, Triggers.Fault, EquipmentState.Aborted);
        machine.Configure(EquipmentState.Paused, Triggers.EmergencyStop, EquipmentState.Aborted);
        machine.Configure(EquipmentState.Paused, Triggers.Stop, EquipmentState.Offline);

        // Aborted has no Fault or EmergencyStop entry, so firing either there makes
        // StateMachine.Fire throw; Reset and Stop are its only exits.
        machine.Configure(EquipmentState.Aborted, Triggers.Reset, EquipmentState.Resetting);
        machine.Configure(EquipmentState.Aborted, Triggers.Stop, EquipmentState.Offline);

        // 复位
        machine.Configure(EquipmentState.Resetting, Triggers.ResetSuccess, EquipmentState.Idle);
        // A failed reset returns to Aborted, so the Reset and ResetFail cycle can repeat.
        machine.Configure(EquipmentState.Resetting, Triggers.ResetFail, EquipmentState.Aborted);
        machine.Configure(EquipmentState.Resetting, Triggers.Fault, EquipmentState.Aborted);
        machine.Configure(EquipmentState.Resetting, Triggers.EmergencyStop, EquipmentState.Aborted);
        machine.Configure(EquipmentState.Resetting, Triggers.Stop, EquipmentState.Offline);
    }

    /// <summary>触发器命名常量，与设备状态机转移表键一致。</summary>
    public static class Triggers
    {
        /// <summary>
        /// StateMachine.Fire matches these values as exact, case-sensitive dictionary keys, so a
        /// differently cased string finds no transition.
        /// </summary>
        public const string Initialize = "Initialize";
        public const string InitializeSuccess = "InitializeSuccess";
        public const string InitializeFail = "InitializeFail";
        public const string Stop = "Stop";
        public const string Start = "Start";
        public const string Complete = "Complete";
        public const string Pause = "Pause";
        public const string Resume = "Resume";
        public const string Fault = "Fault";
        public const string EmergencyStop = "EmergencyStop";
        public const string Reset = "Reset";
        public const string ResetSuccess = "ResetSuccess";
        public const string ResetFail = "ResetFail";
    }
}
