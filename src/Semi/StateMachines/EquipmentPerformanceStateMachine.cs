/*
 * Builds a performance state machine in which any of the six performance states can move to any
 * other through the matching Begin trigger. Resume leaves the current state unchanged. Triggers
 * the table does not allow are only logged in OnRejected.
 */
using BRAVANIA.Equipment.StateMachines;

namespace BRAVANIA.Semi.StateMachines;

public sealed class EquipmentPerformanceStateMachine : DeviceStateMachine<EquipmentPerformanceState, PerformanceTrigger>
{
    public const string DomainName = "Semi.Performance";

    /// <summary>
    /// Drives both transition loops, so a state left out of this list would get no transitions at
    /// all.
    /// </summary>
    private static readonly EquipmentPerformanceState[] AllStates =
    [
        EquipmentPerformanceState.Productive,
        EquipmentPerformanceState.Standby,
        EquipmentPerformanceState.Engineering,
        EquipmentPerformanceState.ScheduledDowntime,
        EquipmentPerformanceState.UnscheduledDowntime,
        EquipmentPerformanceState.NonScheduledTime
    ];

    private readonly BRAVANIA.Core.Abstractions.ILogService? _logger;

    public EquipmentPerformanceStateMachine(
        string machineId,
        EquipmentPerformanceState initialState = EquipmentPerformanceState.Standby,
        string? displayName = null,
        BRAVANIA.Core.Abstractions.ILogService? logger = null)
        : base(machineId, DomainName, displayName ?? machineId, initialState)
    {
        _logger = logger;
    }

    /// <summary>
    /// Equipment "EQ1" gives "E116.Performance.EQ1".
    /// </summary>
    public static string CreateMachineId(string equipmentId) => $"E116.Performance.{equipmentId}";

    protected override void Configure(ITransitionBuilder<EquipmentPerformanceState, PerformanceTrigger> t)
    {
        // 绩效状态之间允许任意转移；Resume 为从任意绩效状态恢复到自身的轻量恢复。
        AllowEverywhere(t, PerformanceTrigger.BeginProductive, EquipmentPerformanceState.Productive);
        AllowEverywhere(t, PerformanceTrigger.BeginStandby, EquipmentPerformanceState.Standby);
        AllowEverywhere(t, PerformanceTrigger.BeginEngineering, EquipmentPerformanceState.Engineering);
        AllowEverywhere(t, PerformanceTrigger.BeginScheduledDown, EquipmentPerformanceState.ScheduledDowntime);
        AllowEverywhere(t, PerformanceTrigger.BeginUnscheduledDown, EquipmentPerformanceState.UnscheduledDowntime);
        AllowEverywhere(t, PerformanceTrigger.BeginNonScheduled, EquipmentPerformanceState.NonScheduledTime);
        // Begin triggers never target the current state, so BeginStandby while in Standby is
        // rejected. Resume is the only self-transition.
        foreach (var state in AllStates)
        {
            t.Allow(state, PerformanceTrigger.Resume, state);
        }
    }

    /// <summary>
    /// Adds from → to for every listed state except the target itself. That gives five transitions
    /// per trigger.
    /// </summary>
    private static void AllowEverywhere(ITransitionBuilder<EquipmentPerformanceState, PerformanceTrigger> t, PerformanceTrigger trigger, EquipmentPerformanceState to)
    {
        foreach (var from in AllStates)
        {
            if (from != to)
            {
                t.Allow(from, trigger, to);
            }
        }
    }

    protected override void OnRejected(PerformanceTrigger trigger, EquipmentPerformanceState current)
    {
        _logger?.Warn($"绩效状态机拒绝非法触发：{MachineId} 当前 {current}，触发 {trigger}");
    }
}
