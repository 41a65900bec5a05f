/*
 * Wafer-robot contract adding per-arm wafer presence and speed as a percentage to the common
 * device operations. It also covers pick and place by station ID, slot number and arm, station
 * mapping, and moves to a station or to a safe position.
 */
using BRAVANIA.Semi.Models;

namespace BRAVANIA.Semi.Devices;

public interface IWaferRobot : ISemiDevice
{
    int ArmCount { get; }
    int SpeedPercent { get; }

    bool HasWafer(RobotArm arm);
    Task<bool> SetSpeedAsync(int speedPercent, CancellationToken ct = default);
    Task<bool> PickAsync(string stationId, int slotNumber, RobotArm arm, CancellationToken ct = default);
    Task<bool> PlaceAsync(string stationId, int slotNumber, RobotArm arm, CancellationToken ct = default);
    Task<SlotMap> MapAsync(string stationId, CancellationToken ct = default);
    Task<bool> MoveToStationAsync(string stationId, CancellationToken ct = default);
    Task<bool> MoveToSafeAsync(CancellationToken ct = default);
}
