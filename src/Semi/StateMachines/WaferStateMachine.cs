/*
 * Tracks one wafer's processing state: Unprocessed goes to InProcess and then Processed, or to
 * Skipped or MappingError. Failure, abort and loss all end in Aborted, and MarkFound returns an
 * Aborted wafer to Unprocessed. Transitions outside this table only produce a warning in
 * OnRejected.
 */
using BRAVANIA.Equipment.StateMachines;

namespace BRAVANIA.Semi.StateMachines;

public sealed class WaferStateMachine : DeviceStateMachine<BRAVANIA.Semi.Models.WaferProcessState, WaferTrigger>
{
    public const string DomainName = "Semi.Material";
    private readonly BRAVANIA.Core.Abstractions.ILogService? _logger;

    public WaferStateMachine(
        string machineId,
        BRAVANIA.Semi.Models.WaferProcessState initialState = BRAVANIA.Semi.Models.WaferProcessState.Unprocessed,
        string? displayName = null,
        BRAVANIA.Core.Abstractions.ILogService? logger = null)
        : base(machineId, DomainName, displayName ?? machineId, initialState)
    {
        _logger = logger;
    }

    /// <summary>
    /// Wafer "C1.03" gives "E90.Substrate.C1.03".
    /// </summary>
    public static string CreateMachineId(string waferId) => $"E90.Substrate.{waferId}";

    protected override void Configure(ITransitionBuilder<BRAVANIA.Semi.Models.WaferProcessState, WaferTrigger> t)
    {
        t.Allow(BRAVANIA.Semi.Models.WaferProcessState.Unprocessed, WaferTrigger.StartProcess, BRAVANIA.Semi.Models.WaferProcessState.InProcess);
        t.Allow(BRAVANIA.Semi.Models.WaferProcessState.InProcess, WaferTrigger.FinishProcess, BRAVANIA.Semi.Models.WaferProcessState.Processed);
        // A mapping failure is accepted only before processing starts, and Abort is the only exit
        // from MappingError.
        t.Allow(BRAVANIA.Semi.Models.WaferProcessState.Unprocessed, WaferTrigger.MapFail, BRAVANIA.Semi.Models.WaferProcessState.MappingError);
        t.Allow(BRAVANIA.Semi.Models.WaferProcessState.InProcess, WaferTrigger.FailProcess, BRAVANIA.Semi.Models.WaferProcessState.Aborted);
        t.Allow(BRAVANIA.Semi.Models.WaferProcessState.Unprocessed, WaferTrigger.Abort, BRAVANIA.Semi.Models.WaferProcessState.Aborted);
        t.Allow(BRAVANIA.Semi.Models.WaferProcessState.InProcess, WaferTrigger.Abort, BRAVANIA.Semi.Models.WaferProcessState.Aborted);
        t.Allow(BRAVANIA.Semi.Models.WaferProcessState.MappingError, WaferTrigger.Abort, BRAVANIA.Semi.Models.WaferProcessState.Aborted);
        // A lost wafer shares the Aborted state with aborted and failed ones, so MarkFound can
        // return any of them to Unprocessed.
        t.Allow(BRAVANIA.Semi.Models.WaferProcessState.Unprocessed, WaferTrigger.MarkLost, BRAVANIA.Semi.Models.WaferProcessState.Aborted);
        t.Allow(BRAVANIA.Semi.Models.WaferProcessState.InProcess, WaferTrigger.MarkLost, BRAVANIA.Semi.Models.WaferProcessState.Aborted);
        t.Allow(BRAVANIA.Semi.Models.WaferProcessState.Processed, WaferTrigger.MarkLost, BRAVANIA.Semi.Models.WaferProcessState.Aborted);
        t.Allow(BRAVANIA.Semi.Models.WaferProcessState.Aborted, WaferTrigger.MarkFound, BRAVANIA.Semi.Models.WaferProcessState.Unprocessed);
        // Skipped has no outgoing transition. Processed can leave only through MarkLost.
        t.Allow(BRAVANIA.Semi.Models.WaferProcessState.Unprocessed, WaferTrigger.Skip, BRAVANIA.Semi.Models.WaferProcessState.Skipped);
    }

    protected override void OnRejected(WaferTrigger trigger, BRAVANIA.Semi.Models.WaferProcessState current)
    {
        _logger?.Warn($"晶圆状态机拒绝非法触发：{MachineId} 当前 {current}，触发 {trigger}");
    }
}
