/*
 * Holds one carrier's identity, slot count and mutable tracking data. The constructor rejects a
 * blank id or a non-positive slot count, and starts the carrier with an all-Unknown slot map sized
 * to its slot count.
 */
namespace BRAVANIA.Semi.Models;

public sealed class Carrier
{
    public Carrier(string carrierId, int slotCount)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(carrierId);
        if (slotCount <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(slotCount), slotCount, "载具槽位数必须大于 0。");
        }

        CarrierId = carrierId;
        SlotCount = slotCount;
        SlotMap = SlotMap.CreateUnknown(slotCount);
    }

    public string CarrierId { get; }
    public int SlotCount { get; }
    public WaferSize Size { get; set; }
    public CarrierState State { get; set; }
    public SlotMap SlotMap { get; set; }
    public string LotId { get; set; } = string.Empty;

    public override string ToString() => $"{CarrierId}({State},{SlotMap.OccupiedCount}/{SlotCount})";
}
