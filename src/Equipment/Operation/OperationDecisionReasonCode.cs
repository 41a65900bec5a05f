/*
 * Reasons attached to an operation decision: allowed, an emergency bypass, or which check denied
 * the command.
 */
namespace BRAVANIA.Equipment.Operation;

public enum OperationDecisionReasonCode
{
    Allowed,
    EmergencyBypass,
    DeniedByLockedControl,
    DeniedByControlAuthority,
    DeniedByOperationMode,
    DeniedByEquipmentState,
    DeniedByBlockingAlarm,
    DeniedBySafetyViolation,
    DeniedByLicense,
    DeniedByUnsupportedCommand
}
