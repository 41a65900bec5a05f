/*
 * Checks DefaultOperationPolicyService, which decides whether a command may run given the
 * operation mode, control authority, command source, equipment state, and the safety and alarm
 * flags. CanExecute returns a decision with a reason code. EnsureCanExecute throws
 * OperationPolicyDeniedException carrying that decision when the command is denied. Taken
 * together, the cases fix which reason wins when several conditions fail at once.
 */
using BRAVANIA.Equipment.Operation;
using BRAVANIA.Equipment.States;
using Code = BRAVANIA.Equipment.Operation.OperationDecisionReasonCode;

namespace BRAVANIA.Tests.Equipment;

public class OperationPolicyTests
{
    private readonly DefaultOperationPolicyService _policy = new();

    /// <summary>
    /// The defaults describe a context in which a production start is allowed: production mode,
    /// local authority, a command from the HMI, an Idle machine, and no safety violation or alarm.
    /// Each case overrides only the field it tests.
    /// </summary>
    private static OperationContext Ctx(
        OperationMode mode = OperationMode.Production,
        ControlMode authority = ControlMode.Local,
        CommandSource source = CommandSource.Hmi,
        EquipmentState state = EquipmentState.Idle,
        bool safety = false,
        bool alarm = false) =>
        new(mode, new ControlAuthoritySnapshot(authority), source, state, safety, alarm);

    /// <summary>
    /// Every decision is also checked for consistency: Allowed must be true exactly when the reason
    /// is Allowed or EmergencyBypass.
    /// </summary>
    private Code Decide(OperationCommand command, OperationContext context)
    {
        var decision = _policy.CanExecute(command, context);
        Assert.Equal(decision.ReasonCode is Code.Allowed or Code.EmergencyBypass, decision.Allowed);
        return decision.ReasonCode;
    }

    [Fact]
    public void ProductionStartFromLocalHmiIsAllowedAndDenialThrows()
    {
        Assert.Equal(Code.Allowed, Decide(OperationCommand.StartProduction, Ctx()));
        _policy.EnsureCanExecute(OperationCommand.StartProduction, Ctx());

        // Starting production while the machine is already Running is refused with the
        // equipment-state reason.
        var ex = Assert.Throws<OperationPolicyDeniedException>(() =>
            _policy.EnsureCanExecute(OperationCommand.StartProduction, Ctx(state: EquipmentState.Running)));
        Assert.Equal(Code.DeniedByEquipmentState, ex.Decision.ReasonCode);
    }

    [Fact]
    public void AuthorityDecidesProductionCommands()
    {
        // Under local authority a remote API command is refused. Under remote authority, SECS/GEM
        // and the remote API may start production but the HMI may not. Remote authority also
        // refuses an HMI jog or recipe edit, even in the modes that would otherwise allow them.
        Assert.Equal(Code.DeniedByControlAuthority, Decide(OperationCommand.StartProduction, Ctx(source: CommandSource.RemoteApi)));
        Assert.Equal(Code.Allowed, Decide(OperationCommand.StartProduction, Ctx(authority: ControlMode.Remote, source: CommandSource.SecsGem)));
        Assert.Equal(Code.Allowed, Decide(OperationCommand.StartProduction, Ctx(authority: ControlMode.Remote, source: CommandSource.RemoteApi)));
        Assert.Equal(Code.DeniedByControlAuthority, Decide(OperationCommand.StartProduction, Ctx(authority: ControlMode.Remote, source: CommandSource.Hmi)));
        Assert.Equal(Code.DeniedByControlAuthority, Decide(OperationCommand.JogAxis, Ctx(mode: OperationMode.Maintenance, authority: ControlMode.Remote)));
        Assert.Equal(Code.DeniedByControlAuthority, Decide(OperationCommand.EditRecipe, Ctx(mode: OperationMode.Engineering, authority: ControlMode.Remote)));
    }

    [Fact]
    public void ModeDecidesManualAndEditCommands()
    {
        // Jog is allowed only in maintenance mode here, recipe edit only in engineering mode, and
        // production start is refused in engineering mode. A maintenance jog on a Running machine
        // passes the mode check but is refused for the equipment state.
        Assert.Equal(Code.DeniedByOperationMode, Decide(OperationCommand.JogAxis, Ctx()));
        Assert.Equal(Code.Allowed, Decide(OperationCommand.JogAxis, Ctx(mode: OperationMode.Maintenance)));
        Assert.Equal(Code.DeniedByOperationMode, Decide(OperationCommand.EditRecipe, Ctx(mode: OperationMode.Maintenance)));
        Assert.Equal(Code.Allowed, Decide(OperationCommand.EditRecipe, Ctx(mode: OperationMode.Engineering)));
        Assert.Equal(Code.DeniedByOperationMode, Decide(OperationCommand.StartProduction, Ctx(mode: OperationMode.Engineering)));
        Assert.Equal(Code.DeniedByEquipmentState, Decide(OperationCommand.JogAxis, Ctx(mode: OperationMode.Maintenance, state: EquipmentState.Running)));
    }

    [Fact]
    public void EmergencyStopBypassesLocksWhileOthersAreStopped()
    {
        // This context has locked authority, a Running machine, a safety violation and an alarm
        // all at once. Emergency stop still gets through with EmergencyBypass, while EditFlow is
        // stopped by the lock.
        var locked = Ctx(authority: ControlMode.Locked, state: EquipmentState.Running, safety: true, alarm: true);
        Assert.Equal(Code.EmergencyBypass, Decide(OperationCommand.EmergencyStop, locked));
        Assert.Equal(Code.DeniedByLockedControl, Decide(OperationCommand.EditFlow, locked));
        // For a production start, a safety violation is reported ahead of an alarm that is also
        // present. With only the alarm set, the alarm is the reason.
        Assert.Equal(Code.DeniedBySafetyViolation, Decide(OperationCommand.StartProduction, Ctx(safety: true, alarm: true)));
        Assert.Equal(Code.DeniedByBlockingAlarm, Decide(OperationCommand.StartProduction, Ctx(alarm: true)));
        // EditFlow is not held back by a safety violation or an alarm, only by the lock above.
        Assert.Equal(Code.Allowed, Decide(OperationCommand.EditFlow, Ctx(safety: true, alarm: true)));
    }
}
