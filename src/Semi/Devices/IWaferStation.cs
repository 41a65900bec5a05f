using BRAVANIA.Semi.Models;

namespace BRAVANIA.Semi.Devices;

/// <summary>Kinds of non-loadport stations in the bank.</summary>
public enum WaferStationKind
{
    /// <summary>Slotted position; wafers remain until a robot or other module removes them.</summary>
    Cooling,
    /// <summary>Intermediate storage station.</summary>
    Buffer,
    /// <summary>Placeholder or verification station.</summary>
    Dummy,
}

/// <summary>Passive bank station storing wafers by slot.</summary>
public interface IWaferStation
{
    /// <summary>
    /// Robots address this station by StationId, the same id used in pick and place calls.
    /// </summary>
    string            StationId { get; }
    string            Name      { get; }
    WaferStationKind  Kind      { get; }
    /// <summary>
    /// Capacity bounds the slot numbers; GetWafer returns null outside it rather than throwing.
    /// </summary>
    int               Capacity  { get; }

    /// <summary>Returns the wafer at the given bank-station slot, or null when the slot is out of range or empty.</summary>
    Wafer? GetWafer(int slotNumber);

    /// <summary>Returns true when the slot has a wafer and is ready for robot access (not inside a process chamber).</summary>
    bool IsSlotReady(int slotNumber);

    /// <summary>Returns the first free slot number, or null when the station is full.</summary>
    int? FindFreeSlot();

    /// <summary>Returns the slot number of the first wafer matching <paramref name="predicate"/>, or null when not found.</summary>
    int? FindWaferSlot(Func<Wafer, bool> predicate);

    /// <summary>
    /// Fires <see cref="SlotsChanged"/> after the shared-state director records a robot movement.
    /// </summary>
    Task<bool> NotifyPlacedAsync(int slotNumber, Wafer wafer, CancellationToken ct = default);

    /// <summary>
    /// Fires <see cref="SlotsChanged"/> after the shared-state director records a robot movement.
    /// </summary>
    Task<Wafer?> NotifyRemovedAsync(int slotNumber, CancellationToken ct = default);

    /// <summary>
    /// Prepares the given slot before a requested wafer is handed to the robot.
    /// </summary>
    Task<bool> PrepareAccessAsync(int slotNumber, CancellationToken ct = default);

    /// <summary>Fired whenever wafer slot contents change.</summary>
    event EventHandler SlotsChanged;
}
