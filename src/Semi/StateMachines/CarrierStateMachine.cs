/*
 * Defines the allowed carrier state transitions on top of the shared DeviceStateMachine base. A
 * carrier goes from arrival through ID read and slot mapping into access and completion, and
 * Departed returns it to NotPresent. ID-read or mapping failures send it to Abnormal, and a later
 * MapOk can bring it back to Mapped. Triggers outside this table reach OnRejected, which only logs
 * a warning.
 */
using BRAVANIA.Equipment.StateMachines;

namespace BRAVANIA.Semi.StateMachines;

public sealed class CarrierStateMachine : DeviceStateMachine<BRAVANIA.Semi.Models.CarrierState, CarrierTrigger>
{
    /// <summary>
    /// Same domain string as WaferStateMachine, so carrier and wafer machines share one domain.
    /// </summary>
    public const string DomainName = "Semi.Material";
    private readonly BRAVANIA.Core.Abstractions.ILogService? _logger;

    public CarrierStateMachine(
        string machineId,
        BRAVANIA.Semi.Models.CarrierState initialState = BRAVANIA.Semi.Models.CarrierState.NotPresent,
        string? displayName = null,
        BRAVANIA.Core.Abstractions.ILogService? logger = null)
        : base(machineId, DomainName, displayName ?? machineId, initialState)
    {
        _logger = logger;
    }

    /// <summary>
    /// One machine per load port: load port "LP1" gives "E87.Carrier.LP1".
    /// </summary>
    public static string CreateMachineId(string loadPortId) => $"E87.Carrier.{loadPortId}";

    protected override void Configure(ITransitionBuilder<BRAVANIA.Semi.Models.CarrierState, CarrierTrigger> t)
    {
        t.Allow(BRAVANIA.Semi.Models.CarrierState.NotPresent, CarrierTrigger.Arrived, BRAVANIA.Semi.Models.CarrierState.Present);

        // IdReadOk from IdRead loops back to itself, so a repeated successful read is accepted
        // rather than rejected.
        t.Allow(BRAVANIA.Semi.Models.CarrierState.Present, CarrierTrigger.IdReadOk, BRAVANIA.Semi.Models.CarrierState.IdRead);
        t.Allow(BRAVANIA.Semi.Models.CarrierState.IdRead, CarrierTrigger.IdReadOk, BRAVANIA.Semi.Models.CarrierState.IdRead);
        t.Allow(BRAVANIA.Semi.Models.CarrierState.Present, CarrierTrigger.IdReadFail, BRAVANIA.Semi.Models.CarrierState.Abnormal);
        t.Allow(BRAVANIA.Semi.Models.CarrierState.IdRead, CarrierTrigger.IdReadFail, BRAVANIA.Semi.Models.CarrierState.Abnormal);

        // Mapping may follow a successful ID read, skip it from Present, or recover a carrier from
        // Abnormal.
        t.Allow(BRAVANIA.Semi.Models.CarrierState.IdRead, CarrierTrigger.MapOk, BRAVANIA.Semi.Models.CarrierState.Mapped);
        t.Allow(BRAVANIA.Semi.Models.CarrierState.Present, CarrierTrigger.MapOk, BRAVANIA.Semi.Models.CarrierState.Mapped);
        t.Allow(BRAVANIA.Semi.Models.CarrierState.Abnormal, CarrierTrigger.MapOk, BRAVANIA.Semi.Models.CarrierState.Mapped);
        t.Allow(BRAVANIA.Semi.Models.CarrierState.Present, CarrierTrigger.MapFail, BRAVANIA.Semi.Models.CarrierState.Abnormal);
        t.Allow(BRAVANIA.Semi.Models.CarrierState.IdRead, CarrierTrigger.MapFail, BRAVANIA.Semi.Models.CarrierState.Abnormal);
        t.Allow(BRAVANIA.Semi.Models.CarrierState.Mapped, CarrierTrigger.MapFail, BRAVANIA.Semi.Models.CarrierState.Abnormal);

        // EndAccess returns to Mapped, so access can begin again. Complete is reachable only from
        // InAccess, and its only configured exit is Departed.
        t.Allow(BRAVANIA.Semi.Models.CarrierState.Mapped, CarrierTrigger.BeginAccess, BRAVANIA.Semi.Models.CarrierState.InAccess);
        t.Allow(BRAVANIA.Semi.Models.CarrierState.InAccess, CarrierTrigger.EndAccess, BRAVANIA.Semi.Models.CarrierState.Mapped);
        t.Allow(BRAVANIA.Semi.Models.CarrierState.InAccess, CarrierTrigger.Completed, BRAVANIA.Semi.Models.CarrierState.Complete);

        // Departed is allowed from each of the six states configured here other than NotPresent,
        // so removal is accepted at any stage.
        t.Allow(BRAVANIA.Semi.Models.CarrierState.Present, CarrierTrigger.Departed, BRAVANIA.Semi.Models.CarrierState.NotPresent);
        t.Allow(BRAVANIA.Semi.Models.CarrierState.IdRead, CarrierTrigger.Departed, BRAVANIA.Semi.Models.CarrierState.NotPresent);
        t.Allow(BRAVANIA.Semi.Models.CarrierState.Mapped, CarrierTrigger.Departed, BRAVANIA.Semi.Models.CarrierState.NotPresent);
        t.Allow(BRAVANIA.Semi.Models.CarrierState.InAccess, CarrierTrigger.Departed, BRAVANIA.Semi.Models.CarrierState.NotPresent);
        t.Allow(BRAVANIA.Semi.Models.CarrierState.Complete, CarrierTrigger.Departed, BRAVANIA.Semi.Models.CarrierState.NotPresent);
        t.Allow(BRAVANIA.Semi.Models.CarrierState.Abnormal, CarrierTrigger.Departed, BRAVANIA.Semi.Models.CarrierState.NotPresent);
    }

    /// <summary>
    /// Writes a warning naming the machine, the current state and the trigger. With no logger
    /// supplied, this does nothing.
    /// </summary>
    protected override void OnRejected(CarrierTrigger trigger, BRAVANIA.Semi.Models.CarrierState current)
    {
        _logger?.Warn($"载具状态机拒绝非法触发：{MachineId} 当前 {current}，触发 {trigger}");
    }
}
