/*
 * Reasons for an abort, with None meaning that no abort reason applies.
 */
namespace BRAVANIA.Equipment.States;

public enum AbortReason
{
    None,

    Fault,

    EmergencyStop,

    SafetyViolation,

    OperatorAbort,

    WatchdogTimeout
}
