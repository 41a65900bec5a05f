/*
 * Defines event payloads for carrier tracking changes, wafer moves and wafer process state
 * changes. Each one captures its values in the constructor and exposes them as read-only
 * properties. The carrier and wafer are passed by reference, so their settable members can change
 * after the event is raised.
 */
using BRAVANIA.Semi.Models;

namespace BRAVANIA.Semi.Tracking;

public sealed class CarrierTrackingChangedEventArgs : EventArgs
{
    public CarrierTrackingChangedEventArgs(string loadPortId, CarrierTrackingChangeKind kind, Carrier carrier)
    {
        LoadPortId = loadPortId;
        Kind = kind;
        Carrier = carrier;
    }

    public string LoadPortId { get; }
    public CarrierTrackingChangeKind Kind { get; }
    public Carrier Carrier { get; }
}

public sealed class WaferMovedEventArgs : EventArgs
{
    public WaferMovedEventArgs(Wafer wafer, WaferLocation from, WaferLocation to)
    {
        Wafer = wafer;
        From = from;
        To = to;
    }

    public Wafer Wafer { get; }
    public WaferLocation From { get; }
    public WaferLocation To { get; }
}

public sealed class WaferProcessStateChangedEventArgs : EventArgs
{
    /// <summary>
    /// Previous and new states are stored here, so they stay fixed even if Wafer.ProcessState is
    /// set again later.
    /// </summary>
    public WaferProcessStateChangedEventArgs(Wafer wafer, WaferProcessState previousState, WaferProcessState newState)
    {
        Wafer = wafer;
        PreviousState = previousState;
        NewState = newState;
    }

    public Wafer Wafer { get; }
    public WaferProcessState PreviousState { get; }
    public WaferProcessState NewState { get; }
}
