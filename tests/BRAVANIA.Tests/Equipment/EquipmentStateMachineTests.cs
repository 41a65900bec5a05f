/*
 * Checks the equipment state machine and the roll-up of child states into one parent state. A
 * machine built without a state starts Offline. Each Fire call moves it along an allowed
 * transition and raises StateChanged with the old state, the new state and the trigger. A trigger
 * that is not allowed from the current state throws InvalidStateTransitionException, and the
 * machine keeps its state and raises no event. WorstOfChildrenAggregator folds a list of child
 * states into the single state the parent reports.
 */
using BRAVANIA.Equipment.Exceptions;
using BRAVANIA.Equipment.StateMachines;
using BRAVANIA.Equipment.States;
using T = BRAVANIA.Equipment.StateMachines.EquipmentStateMachineConfig.Triggers;

namespace BRAVANIA.Tests.Equipment;

public class EquipmentStateMachineTests
{
    [Fact]
    public void LifeCycleRunsOfflineToRunning()
    {
        var machine = new EquipmentStateMachine();
        var changes = new List<string>();
        // Each transition is recorded as text, so the whole sequence, including the trigger that
        // caused each step, can be compared in one assertion.
        machine.StateChanged += (_, e) => changes.Add($"{e.OldState}->{e.NewState}({e.Trigger})");

        machine.Fire(T.Initialize);
        machine.Fire(T.InitializeSuccess);
        machine.Fire(T.Start);

        Assert.Equal(EquipmentState.Running, machine.CurrentState);
        Assert.Equal(["Offline->Initializing(Initialize)", "Initializing->Idle(InitializeSuccess)", "Idle->Running(Start)"], changes);
        // CanTransition asks about a target state, not a trigger: from Running, Paused can be
        // reached but Resetting cannot.
        Assert.True(machine.CanTransition(EquipmentState.Paused));
        Assert.False(machine.CanTransition(EquipmentState.Resetting));
    }

    [Fact]
    public void TriggerNotAllowedThrowsAndKeepsState()
    {
        // StationStateMachine takes the same trigger set. Building it directly in Running skips
        // the start-up sequence.
        var machine = new StationStateMachine(EquipmentState.Running);
        var raised = false;
        machine.StateChanged += (_, _) => raised = true;

        var ex = Assert.Throws<InvalidStateTransitionException>(() => machine.Fire(T.Reset));
        // The exception carries the state the machine was in when the trigger was refused.
        Assert.Equal(EquipmentState.Running, ex.State);
        // Fire also accepts a plain string, and the lower-case name "pause" is refused from
        // Running as well.
        Assert.Throws<InvalidStateTransitionException>(() => machine.Fire("pause"));

        Assert.Equal(EquipmentState.Running, machine.CurrentState);
        Assert.False(raised);
    }

    [Fact]
    public void ResettingLeavesOnFaultEmergencyStopAndStop()
    {
        // A fresh machine is built for each case, so one case's transition cannot change the next
        // case's starting state.
        foreach (var (trigger, target) in new[] { (T.Fault, EquipmentState.Aborted), (T.EmergencyStop, EquipmentState.Aborted), (T.Stop, EquipmentState.Offline) })
        {
            var machine = new EquipmentStateMachine(EquipmentState.Resetting);
            machine.Fire(trigger);
            Assert.Equal(target, machine.CurrentState);
        }
    }

    [Fact]
    public void RollUpTakesWorstChild()
    {
        // The cases fix a severity order in which the worst child wins. Aborted outranks
        // Initializing, which outranks Resetting, which outranks Paused, which outranks Running
        // and Idle. Input order does not matter, and an empty list rolls up to Offline.
        Assert.Equal(EquipmentState.Paused, WorstOfChildrenAggregator.Aggregate([EquipmentState.Idle, EquipmentState.Running, EquipmentState.Paused]));
        Assert.Equal(EquipmentState.Offline, WorstOfChildrenAggregator.Aggregate([]));
        Assert.Equal(EquipmentState.Resetting, WorstOfChildrenAggregator.Aggregate([EquipmentState.Idle, EquipmentState.Resetting]));
        Assert.Equal(EquipmentState.Resetting, WorstOfChildrenAggregator.Aggregate([EquipmentState.Resetting, EquipmentState.Running]));
        Assert.Equal(EquipmentState.Initializing, WorstOfChildrenAggregator.Aggregate([EquipmentState.Initializing, EquipmentState.Resetting]));
        Assert.Equal(EquipmentState.Aborted, WorstOfChildrenAggregator.Aggregate([EquipmentState.Aborted, EquipmentState.Paused, EquipmentState.Offline]));
    }
}
