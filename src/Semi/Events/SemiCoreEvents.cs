/*
 * Wraps each tracking event-argument type in a class derived from BRAVANIAEventBase: one for wafer
 * moves, one for wafer process-state changes and one for carrier tracking changes. Each wrapper
 * takes the arguments in its constructor and exposes them read-only as Args.
 */
using BRAVANIA.Core.Events;
using BRAVANIA.Semi.Tracking;

namespace BRAVANIA.Semi.Events;

public sealed class WaferMovedEvent : BRAVANIAEventBase
{
    public WaferMovedEvent(WaferMovedEventArgs args) => Args = args;
    public WaferMovedEventArgs Args { get; }
}

public sealed class WaferProcessStateChangedEvent : BRAVANIAEventBase
{
    public WaferProcessStateChangedEvent(WaferProcessStateChangedEventArgs args) => Args = args;
    public WaferProcessStateChangedEventArgs Args { get; }
}

public sealed class CarrierTrackingChangedEvent : BRAVANIAEventBase
{
    public CarrierTrackingChangedEvent(CarrierTrackingChangedEventArgs args) => Args = args;
    public CarrierTrackingChangedEventArgs Args { get; }
}
