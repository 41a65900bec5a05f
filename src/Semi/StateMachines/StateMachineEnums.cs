/*
 * Trigger enums for the carrier, wafer, equipment-performance and process-job state machines, with
 * state enums for the last two. Each Begin-prefixed performance trigger matches the
 * EquipmentPerformanceState of similar name, such as BeginScheduledDown and ScheduledDowntime. The
 * process-job triggers name moves between ProcessJobState values.
 */
namespace BRAVANIA.Semi.StateMachines;

public enum CarrierTrigger
{
    Arrived,
    IdReadOk,
    IdReadFail,
    MapOk,
    MapFail,
    BeginAccess,
    EndAccess,
    Completed,
    Departed,
}

public enum WaferTrigger
{
    StartProcess,
    FinishProcess,
    FailProcess,
    MapFail,
    Abort,
    MarkLost,
    MarkFound,
    Skip,
}

public enum EquipmentPerformanceState
{
    Productive,
    Standby,
    Engineering,
    ScheduledDowntime,
    UnscheduledDowntime,
    NonScheduledTime,
}

public enum PerformanceTrigger
{
    BeginProductive,
    BeginStandby,
    BeginEngineering,
    BeginScheduledDown,
    BeginUnscheduledDown,
    BeginNonScheduled,
    Resume,
}

public enum ProcessJobState
{
    Queued,
    Selected,
    SettingUp,
    Executing,
    Paused,
    Completed,
    Aborted,
}

public enum ProcessJobTrigger
{
    Select,
    SetupDone,
    Start,
    Pause,
    Resume,
    Complete,
    Abort,
    Fail,
}
