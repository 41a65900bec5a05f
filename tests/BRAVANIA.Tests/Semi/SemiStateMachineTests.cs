/*
 * Runs the carrier, wafer and process-job state machines through fixed trigger sequences, checking
 * which triggers each one accepts and refuses. It then checks that a performance state machine
 * tracks an equipment state machine through one subscription. The equipment machine's StateChanged
 * handler maps each new equipment state to a performance state and fires the matching Begin
 * trigger only when that state differs from the current one.
 */
using BRAVANIA.Equipment.StateMachines;
using BRAVANIA.Equipment.States;
using BRAVANIA.Semi.Models;
using BRAVANIA.Semi.StateMachines;
using T = BRAVANIA.Equipment.StateMachines.EquipmentStateMachineConfig.Triggers;

namespace BRAVANIA.Tests.Semi;

public class SemiStateMachineTests
{
    [Fact]
    public void MaterialAndJobMachinesFollowTheirTriggers()
    {
        var carrier = new CarrierStateMachine("LP1");
        // The five triggers must be accepted in this order to reach Complete. After that, MapOk is
        // refused, and Departed returns the carrier to NotPresent.
        foreach (var trigger in new[] { CarrierTrigger.Arrived, CarrierTrigger.IdReadOk, CarrierTrigger.MapOk, CarrierTrigger.BeginAccess, CarrierTrigger.Completed })
        {
            Assert.True(carrier.Fire(trigger));
        }
        Assert.Equal(CarrierState.Complete, carrier.Current);
        Assert.False(carrier.Fire(CarrierTrigger.MapOk));
        Assert.True(carrier.Fire(CarrierTrigger.Departed));
        Assert.Equal(CarrierState.NotPresent, carrier.Current);

        var log = new TestLog();
        var wafer = new WaferStateMachine("w1", logger: log);
        Assert.True(wafer.Fire(WaferTrigger.StartProcess));
        Assert.Equal(WaferProcessState.InProcess, wafer.Current);
        Assert.True(wafer.Fire(WaferTrigger.FinishProcess));
        // A second StartProcess on a processed wafer is refused, and exactly one WARN line is
        // logged over the three fires.
        Assert.False(wafer.Fire(WaferTrigger.StartProcess));
        Assert.Equal(WaferProcessState.Processed, wafer.Current);
        Assert.Single(log.Lines, l => l.StartsWith("WARN"));

        var job = new ProcessJobStateMachine("J1");
        // Start is refused before Select and SetupDone, and Abort is refused once the job is
        // Completed.
        Assert.False(job.Fire(ProcessJobTrigger.Start));
        foreach (var trigger in new[] { ProcessJobTrigger.Select, ProcessJobTrigger.SetupDone, ProcessJobTrigger.Start, ProcessJobTrigger.Complete })
        {
            Assert.True(job.Fire(trigger));
        }
        Assert.Equal(ProcessJobState.Completed, job.Current);
        Assert.False(job.Fire(ProcessJobTrigger.Abort));
    }

    [Fact]
    public void PerformanceFollowsEquipmentStateThroughTheMapping()
    {
        EquipmentPerformanceMapping.EnsureComplete();
        // Maps each performance state to the trigger that enters it, so the handler can look the
        // trigger up from the mapped target.
        var begin = new Dictionary<EquipmentPerformanceState, PerformanceTrigger>
        {
            [EquipmentPerformanceState.Productive] = PerformanceTrigger.BeginProductive,
            [EquipmentPerformanceState.Standby] = PerformanceTrigger.BeginStandby,
            [EquipmentPerformanceState.Engineering] = PerformanceTrigger.BeginEngineering,
            [EquipmentPerformanceState.ScheduledDowntime] = PerformanceTrigger.BeginScheduledDown,
            [EquipmentPerformanceState.UnscheduledDowntime] = PerformanceTrigger.BeginUnscheduledDown,
        };
        var equipment = new EquipmentStateMachine();
        var performance = new EquipmentPerformanceStateMachine(EquipmentPerformanceStateMachine.CreateMachineId("EQ1"),
            EquipmentPerformanceMapping.Map(equipment.CurrentState));
        var seen = new List<EquipmentPerformanceState>();
        equipment.StateChanged += (_, e) =>
        {
            var target = EquipmentPerformanceMapping.Map(e.NewState, e.NewState == EquipmentState.Aborted ? AbortReason.OperatorAbort : null);
            // Skipping the fire when the target already matches covers consecutive equipment
            // states with the same performance state, such as Fault then Reset, which both stay
            // Engineering.
            if (target != performance.Current)
            {
                Assert.True(performance.Fire(begin[target]));
            }
            seen.Add(performance.Current);
        };

        // Eight triggers give eight entries in seen, one per StateChanged event. Initialize gives
        // Engineering, InitializeSuccess Standby, Start Productive, Pause Standby, Fault and Reset
        // Engineering, ResetSuccess Standby and Stop ScheduledDowntime.
        foreach (var trigger in new[] { T.Initialize, T.InitializeSuccess, T.Start, T.Pause, T.Fault, T.Reset, T.ResetSuccess, T.Stop })
        {
            equipment.Fire(trigger);
        }

        Assert.Equal(
        [
            EquipmentPerformanceState.Engineering, EquipmentPerformanceState.Standby, EquipmentPerformanceState.Productive,
            EquipmentPerformanceState.Standby, EquipmentPerformanceState.Engineering, EquipmentPerformanceState.Engineering,
            EquipmentPerformanceState.Standby, EquipmentPerformanceState.ScheduledDowntime,
        ], seen);
        // Aborted maps to UnscheduledDowntime both with no abort reason and with EmergencyStop.
        Assert.Equal(EquipmentPerformanceState.UnscheduledDowntime, EquipmentPerformanceMapping.Map(EquipmentState.Aborted));
        Assert.Equal(EquipmentPerformanceState.UnscheduledDowntime, EquipmentPerformanceMapping.Map(EquipmentState.Aborted, AbortReason.EmergencyStop));
    }
}
