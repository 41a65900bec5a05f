/*
 * Encodes a process job's lifecycle: Queued, Selected, SettingUp, Executing, then Completed, with
 * Executing able to pause and resume. Abort is accepted from every non-final state, and Fail from
 * SettingUp onward; both end in Aborted. Completed and Aborted have no outgoing transitions, so a
 * finished job machine accepts no further triggers.
 */
using BRAVANIA.Equipment.StateMachines;

namespace BRAVANIA.Semi.StateMachines;

public sealed class ProcessJobStateMachine : DeviceStateMachine<ProcessJobState, ProcessJobTrigger>
{
    public const string DomainName = "Semi.Process";
    private readonly BRAVANIA.Core.Abstractions.ILogService? _logger;

    public ProcessJobStateMachine(
        string machineId,
        ProcessJobState initialState = ProcessJobState.Queued,
        string? displayName = null,
        BRAVANIA.Core.Abstractions.ILogService? logger = null)
        : base(machineId, DomainName, displayName ?? machineId, initialState)
    {
        _logger = logger;
    }

    /// <summary>
    /// Job "J1" gives "E40.ProcessJob.J1".
    /// </summary>
    public static string CreateMachineId(string jobId) => $"E40.ProcessJob.{jobId}";

    protected override void Configure(ITransitionBuilder<ProcessJobState, ProcessJobTrigger> t)
    {
        t.Allow(ProcessJobState.Queued, ProcessJobTrigger.Select, ProcessJobState.Selected);
        // SetupDone is the trigger that moves Selected into SettingUp, and Start then leaves
        // SettingUp for Executing.
        t.Allow(ProcessJobState.Selected, ProcessJobTrigger.SetupDone, ProcessJobState.SettingUp);
        t.Allow(ProcessJobState.SettingUp, ProcessJobTrigger.Start, ProcessJobState.Executing);
        t.Allow(ProcessJobState.Executing, ProcessJobTrigger.Complete, ProcessJobState.Completed);

        t.Allow(ProcessJobState.Executing, ProcessJobTrigger.Pause, ProcessJobState.Paused);
        t.Allow(ProcessJobState.Paused, ProcessJobTrigger.Resume, ProcessJobState.Executing);

        t.Allow(ProcessJobState.Queued, ProcessJobTrigger.Abort, ProcessJobState.Aborted);
        t.Allow(ProcessJobState.Selected, ProcessJobTrigger.Abort, ProcessJobState.Aborted);
        t.Allow(ProcessJobState.SettingUp, ProcessJobTrigger.Abort, ProcessJobState.Aborted);
        t.Allow(ProcessJobState.Executing, ProcessJobTrigger.Abort, ProcessJobState.Aborted);
        t.Allow(ProcessJobState.Paused, ProcessJobTrigger.Abort, ProcessJobState.Aborted);

        // Fail is not allowed from Queued or Selected. Because it lands in Aborted like Abort
        // does, the final state alone cannot tell a failure from an abort.
        t.Allow(ProcessJobState.SettingUp, ProcessJobTrigger.Fail, ProcessJobState.Aborted);
        t.Allow(ProcessJobState.Executing, ProcessJobTrigger.Fail, ProcessJobState.Aborted);
        t.Allow(ProcessJobState.Paused, ProcessJobTrigger.Fail, ProcessJobState.Aborted);
    }

    protected override void OnRejected(ProcessJobTrigger trigger, ProcessJobState current)
    {
        _logger?.Warn($"ProcessJob 状态机拒绝非法触发：{MachineId} 当前 {current}，触发 {trigger}");
    }
}
