/*
 * Decides whether an operation command may run by passing it through a fixed sequence of checks,
 * where the first denial wins. Emergency stop always passes, a locked control authority blocks
 * everything else, and safety violations and blocking alarms block machine actions. After that,
 * the equipment state must fit the command, and finally the operation mode decides which commands
 * and command sources are accepted. CanExecute returns the decision as a value, while
 * EnsureCanExecute throws when it is a denial. The three static command sets are read both by the
 * mode checks and by IsMachineAction, so editing a set changes several rules at once.
 */
using BRAVANIA.Equipment.States;

namespace BRAVANIA.Equipment.Operation;

/// <summary>默认操作策略服务。</summary>
public sealed class DefaultOperationPolicyService : IOperationPolicyService
{
    /// <summary>
    /// Commands that change the production flow. In production mode only these are gated by control
    /// authority and command source, and each one counts as a machine action.
    /// </summary>
    private static readonly HashSet<OperationCommand> ProductionCommands =
    [
        OperationCommand.StartProduction,
        OperationCommand.PauseProduction,
        OperationCommand.ResumeProduction,
        OperationCommand.StopProduction,
        OperationCommand.GoOnline,
        OperationCommand.ResetProduction,
    ];

    /// <summary>
    /// ToggleOutput sits here, so it counts as a machine action and is blocked by safety violations
    /// and blocking alarms, even though the mode checks also name it separately.
    /// </summary>
    private static readonly HashSet<OperationCommand> MachineMotionCommands =
    [
        OperationCommand.JogAxis,
        OperationCommand.HomeAxis,
        OperationCommand.ToggleOutput,
    ];

    /// <summary>
    /// Only ValidateEngineeringMode allows these; production and maintenance modes deny every one
    /// of them.
    /// </summary>
    private static readonly HashSet<OperationCommand> EngineeringCommands =
    [
        OperationCommand.RunFlowDebug,
        OperationCommand.EditFlow,
        OperationCommand.EditRecipe,
        OperationCommand.ActivateRecipe,
        OperationCommand.EditEquipmentConfig,
    ];

    /// <inheritdoc />
    public OperationDecision CanExecute(OperationCommand command, OperationContext context)
    {
        // Checked before the lock test, so emergency stop passes even when control is Locked or a
        // safety violation is present.
        if (command == OperationCommand.EmergencyStop)
        {
            return OperationDecision.Allow(OperationDecisionReasonCode.EmergencyBypass, "急停在任何模式和控制权下允许执行。");
        }

        if (context.ControlAuthority.Mode == ControlMode.Locked)
        {
            return OperationDecision.Deny(OperationDecisionReasonCode.DeniedByLockedControl, "当前控制权已锁定，拒绝普通控制动作。");
        }

        // Safety is tested before alarms, so when both hold the reported reason is
        // DeniedBySafetyViolation. Editing and config commands are not machine actions and pass
        // both checks.
        if (context.HasSafetyViolation && IsMachineAction(command))
        {
            return OperationDecision.Deny(OperationDecisionReasonCode.DeniedBySafetyViolation, "存在安全违规，拒绝真机动作。");
        }

        if (context.HasBlockingAlarm && IsMachineAction(command))
        {
            return OperationDecision.Deny(OperationDecisionReasonCode.DeniedByBlockingAlarm, "存在阻塞报警，拒绝真机动作。");
        }

        // The state check runs before the mode check, so a command that does not fit the current
        // state is denied by state even if the mode would also reject it.
        OperationDecision stateDecision = ValidateEquipmentState(command, context.EquipmentState);
        if (!stateDecision.Allowed)
        {
            return stateDecision;
        }

        // Any OperationMode value other than the three handled here is denied, not allowed.
        return context.OperationMode switch
        {
            OperationMode.Production => ValidateProductionMode(command, context),
            OperationMode.Maintenance => ValidateMaintenanceMode(command, context),
            OperationMode.Engineering => ValidateEngineeringMode(command, context),
            _ => OperationDecision.Deny(OperationDecisionReasonCode.DeniedByOperationMode, "未知操作模式，拒绝执行。"),
        };
    }

    /// <inheritdoc />
    public void EnsureCanExecute(OperationCommand command, OperationContext context)
    {
        OperationDecision decision = CanExecute(command, context);
        if (!decision.Allowed)
        {
            throw new OperationPolicyDeniedException(command, decision);
        }
    }

    /// <summary>
    /// Only the commands named in the cases carry a state rule; StopProduction, the editing
    /// commands and all others fall through to Allow. The first matching case wins.
    /// </summary>
    private static OperationDecision ValidateEquipmentState(OperationCommand command, EquipmentState equipmentState)
    {
        switch (command)
        {
            case OperationCommand.StartProduction when equipmentState != EquipmentState.Idle:
                return OperationDecision.Deny(OperationDecisionReasonCode.DeniedByEquipmentState, "启动生产仅允许在 Idle 状态执行。");
            case OperationCommand.PauseProduction when equipmentState != EquipmentState.Running:
                return OperationDecision.Deny(OperationDecisionReasonCode.DeniedByEquipmentState, "暂停生产仅允许在 Running 状态执行。");
            case OperationCommand.ResumeProduction when equipmentState != EquipmentState.Paused:
                return OperationDecision.Deny(OperationDecisionReasonCode.DeniedByEquipmentState, "恢复生产仅允许在 Paused 状态执行。");
            case OperationCommand.GoOnline when equipmentState != EquipmentState.Offline:
                return OperationDecision.Deny(OperationDecisionReasonCode.DeniedByEquipmentState, "重新上线仅允许在 Offline 状态执行。");
            // This case comes before the general reset case so that Running gets its specific
            // message. For example, ResetProduction in Offline skips this case and is denied by
            // the next one, while in Aborted both cases miss and it is allowed.
            case OperationCommand.ResetProduction when equipmentState == EquipmentState.Running:
                return OperationDecision.Deny(OperationDecisionReasonCode.DeniedByEquipmentState, "Running 状态禁止复位生产。");
            case OperationCommand.ResetProduction
                when equipmentState is not (EquipmentState.Idle or EquipmentState.Paused or EquipmentState.Aborted):
                return OperationDecision.Deny(OperationDecisionReasonCode.DeniedByEquipmentState, "复位生产仅允许在 Idle、Paused 或 Aborted 状态执行。");
            case OperationCommand.JogAxis or OperationCommand.HomeAxis or OperationCommand.ToggleOutput
                when equipmentState == EquipmentState.Running:
                return OperationDecision.Deny(OperationDecisionReasonCode.DeniedByEquipmentState, "Running 状态禁止点动、回零和 IO 输出动作。");
        }

        return OperationDecision.Allow(OperationDecisionReasonCode.Allowed, "允许执行。");
    }

    private static OperationDecision ValidateProductionMode(OperationCommand command, OperationContext context)
    {
        if (ProductionCommands.Contains(command))
        {
            // Production commands need the source to match the authority: Local requires Hmi, and
            // Remote requires SecsGem, RemoteApi or System. Example: StartProduction in Idle with
            // Remote authority from Hmi matches neither branch and is denied with
            // DeniedByControlAuthority.
            if (context.ControlAuthority.Mode == ControlMode.Local
                && context.CommandSource is CommandSource.Hmi)
            {
                return OperationDecision.Allow(OperationDecisionReasonCode.Allowed, "允许执行。");
            }

            if (context.ControlAuthority.Mode == ControlMode.Remote
                && context.CommandSource is CommandSource.SecsGem or CommandSource.RemoteApi or CommandSource.System)
            {
                return OperationDecision.Allow(OperationDecisionReasonCode.Allowed, "允许执行。");
            }

            return OperationDecision.Deny(OperationDecisionReasonCode.DeniedByControlAuthority, "当前命令来源不拥有生产控制权。");
        }

        // These three pass in production mode without any authority or source test.
        if (command is OperationCommand.ToggleOutput or OperationCommand.RunFlowDebug or OperationCommand.EditFlow)
        {
            return OperationDecision.Allow(OperationDecisionReasonCode.Allowed, "允许执行。");
        }

        return OperationDecision.Deny(OperationDecisionReasonCode.DeniedByOperationMode, "生产模式不允许该操作。 ");
    }

    private static OperationDecision ValidateMaintenanceMode(OperationCommand command, OperationContext context)
    {
        // Any non-Local authority is denied here before the command is looked at, so Remote
        // control can issue nothing in maintenance mode except emergency stop.
        if (context.ControlAuthority.Mode != ControlMode.Local)
        {
            return OperationDecision.Deny(OperationDecisionReasonCode.DeniedByControlAuthority, "维护模式只允许本地控制权执行操作。");
        }

        // Production commands are not in this list, so StartProduction in maintenance mode, for
        // example, is denied with DeniedByOperationMode.
        if (MachineMotionCommands.Contains(command) || command is OperationCommand.ToggleOutput or OperationCommand.RunFlowDebug or OperationCommand.EditFlow)
        {
            return OperationDecision.Allow(OperationDecisionReasonCode.Allowed, "允许执行。");
        }

        return OperationDecision.Deny(OperationDecisionReasonCode.DeniedByOperationMode, "维护模式不允许该操作。 ");
    }

    private static OperationDecision ValidateEngineeringMode(OperationCommand command, OperationContext context)
    {
        if (context.ControlAuthority.Mode != ControlMode.Local)
        {
            return OperationDecision.Deny(OperationDecisionReasonCode.DeniedByControlAuthority, "工程模式只允许本地控制权执行操作。");
        }

        // The widest allow list: engineering commands plus motion, debug and flow editing, but
        // still no production commands.
        if (EngineeringCommands.Contains(command) || MachineMotionCommands.Contains(command) || command is OperationCommand.ToggleOutput or OperationCommand.RunFlowDebug or OperationCommand.EditFlow)
        {
            return OperationDecision.Allow(OperationDecisionReasonCode.Allowed, "允许执行。");
        }

        return OperationDecision.Deny(OperationDecisionReasonCode.DeniedByOperationMode, "工程模式不允许该操作。 ");
    }

    /// <summary>
    /// Used only by the safety and alarm checks; editing commands and EmergencyStop are not machine
    /// actions.
    /// </summary>
    private static bool IsMachineAction(OperationCommand command)
    {
        return ProductionCommands.Contains(command)
               || MachineMotionCommands.Contains(command)
               || command == OperationCommand.RunFlowDebug;
    }
}
