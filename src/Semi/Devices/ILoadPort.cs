/*
 * Load-port contract adding slot count, carrier presence, door open state, opening, closing, slot
 * mapping and carrier ID reading to the common device operations. Presence changes are raised
 * through an event whose arguments carry the port ID and the new presence value.
 */
using BRAVANIA.Semi.Models;

namespace BRAVANIA.Semi.Devices;

public interface ILoadPort : ISemiDevice
{
    int SlotCount { get; }
    bool IsCarrierPresent { get; }
    bool IsOpened { get; }

    Task<bool> OpenAsync(CancellationToken ct = default);
    Task<bool> CloseAsync(CancellationToken ct = default);
    Task<SlotMap> MapAsync(CancellationToken ct = default);
    Task<string> ReadCarrierIdAsync(CancellationToken ct = default);

    event EventHandler<CarrierPresenceChangedEventArgs> CarrierPresenceChanged;
}

public sealed class CarrierPresenceChangedEventArgs : EventArgs
{
    public CarrierPresenceChangedEventArgs(string loadPortId, bool present)
    {
        LoadPortId = loadPortId;
        Present    = present;
    }
    public string LoadPortId { get; }
    public bool   Present    { get; }
}
