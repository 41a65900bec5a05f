/*
 * Contract for a service that is notified of carrier events and wafer changes. Carrier events are
 * arrival, ID read, mapping, state change and departure, each keyed by load-port ID; wafer changes
 * are moves between two locations and process-state changes. Queries return the carrier at a port,
 * a wafer or its location by ID, the entries at one location, or a snapshot list.
 */
using BRAVANIA.Semi.Models;

namespace BRAVANIA.Semi.Tracking;

public enum CarrierTrackingChangeKind
{
    Arrived,
    IdRead,
    IdReadFailed,
    Mapped,
    StateChanged,
    Departed,
}

public interface IWaferTrackingService
{
    void NotifyCarrierArrived(string loadPortId, Carrier carrier);
    void NotifyCarrierIdRead(string loadPortId, string carrierId, bool readSucceeded);
    void NotifyCarrierMapped(string loadPortId, SlotMap slotMap);
    void NotifyCarrierDeparted(string loadPortId);
    void NotifyCarrierStateChanged(string loadPortId, CarrierState state);

    void NotifyWaferMoved(string waferId, WaferLocation from, WaferLocation to);
    /// <summary>
    /// recipeName defaults to an empty string, so a state change can be reported without a recipe.
    /// </summary>
    void NotifyWaferProcessStateChanged(string waferId, WaferProcessState state, string recipeName = "");

    Carrier? GetCarrier(string loadPortId);
    Wafer? FindWafer(string waferId);
    WaferLocation GetWaferLocation(string waferId);
    IReadOnlyList<WaferSnapshotEntry> GetWafersAt(WaferLocationKind kind, string locationId);
    IReadOnlyList<WaferSnapshotEntry> Snapshot();
}
