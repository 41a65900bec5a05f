/*
 * Record locating a wafer by kind, location ID, slot and robot arm. Each factory fills the fields
 * its kind uses and leaves the others at 0 or RobotArm.None, and record equality compares all four
 * fields.
 */
namespace BRAVANIA.Semi.Models;

/// <summary>
/// Physical location of a wafer in a tool.
/// Uses record with init properties for immutability.
/// </summary>
public sealed record WaferLocation(
    WaferLocationKind Kind,
    string LocationId,
    int Slot = 0,
    RobotArm Arm = RobotArm.None)
{
    /// <summary>Returns a sentinel value meaning "unknown location".</summary>
    public static WaferLocation Unknown { get; } =
        new(WaferLocationKind.Unknown, string.Empty, 0, RobotArm.None);

    public static WaferLocation AtLoadPort(string loadPortId, int slotNumber) =>
        new(WaferLocationKind.LoadPort, loadPortId, slotNumber, RobotArm.None);

    public static WaferLocation OnRobotArm(string robotId, RobotArm arm) =>
        new(WaferLocationKind.RobotArm, robotId, 0, arm);

    public static WaferLocation AtAligner(string alignerId) =>
        new(WaferLocationKind.Aligner, alignerId, 0, RobotArm.None);

    /// <summary>
    /// Slot defaults to 1, so a chamber without numbered slots reads as slot 1 rather than 0.
    /// </summary>
    public static WaferLocation InChamber(string chamberId, int slotNumber = 1) =>
        new(WaferLocationKind.ProcessChamber, chamberId, slotNumber, RobotArm.None);

    public static WaferLocation AtStation(WaferLocationKind stationKind, string stationId, int slotNumber) =>
        new(stationKind, stationId, slotNumber, RobotArm.None);

    /// <summary>
    /// Robot-arm locations print the arm in place of the slot, and aligner locations print no slot.
    /// For example, OnRobotArm("R1", RobotArm.Upper) gives "RobotArm:R1/Upper", and
    /// AtLoadPort("LP1", 3) gives "LoadPort:LP1/Slot3".
    /// </summary>
    public override string ToString() => Kind switch
    {
        WaferLocationKind.RobotArm => $"{Kind}:{LocationId}/{Arm}",
        WaferLocationKind.Aligner => $"{Kind}:{LocationId}",
        WaferLocationKind.Unknown => "Unknown",
        _ => $"{Kind}:{LocationId}/Slot{Slot}",
    };
}
