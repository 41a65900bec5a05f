/*
 * Enumerations for carrier state, robot arm, wafer location kind, wafer process state, slot-map
 * state, wafer size and substrate kind.
 */
namespace BRAVANIA.Semi.Models;

public enum CarrierState
{
    NotPresent,
    Present,
    IdRead,
    Mapped,
    InAccess,
    Complete,
    Abnormal,
}

public enum RobotArm
{
    /// <summary>
    /// None marks locations that involve no arm; WaferLocation uses it for every kind except
    /// robot-arm locations.
    /// </summary>
    None,
    Upper,
    Lower,
}

public enum WaferLocationKind
{
    Unknown,
    LoadPort,
    RobotArm,
    Aligner,
    ProcessChamber,
    CoolingStation,
    BufferStation,
    DummyStation,
}

public enum WaferProcessState
{
    Unprocessed,
    InProcess,
    Processed,
    Aborted,
    MappingError,
    Skipped,
}

public enum SlotState
{
    Empty,
    Present,
    DoubleSlotted,
    CrossSlotted,
    /// <summary>
    /// Unknown is pinned to 9, so the values 4 to 8 are unassigned.
    /// </summary>
    Unknown = 9,
}

public enum WaferSize
{
    /// <summary>
    /// Each value equals the nominal diameter in inches, so casting Inch8 to int gives 8.
    /// </summary>
    Unknown = 0,
    Inch2   = 2,
    Inch3   = 3,
    Inch4   = 4,
    Inch6   = 6,
    Inch8   = 8,
    Inch12  = 12,
}

/// <summary>Substrate kind: regular wafer or plate/mask.</summary>
public enum SubstrateKind
{
    Wafer,
    Plate,
}
