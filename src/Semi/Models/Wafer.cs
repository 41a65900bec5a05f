/*
 * Describes one wafer: identity and origin fields fixed at creation through init, plus process
 * state, recipe and job, which stay settable. DeriveId pads the slot to two digits, so carrier
 * "C1" slot 3 gives "C1.03".
 */
namespace BRAVANIA.Semi.Models;

public sealed class Wafer
{
    public Wafer(string waferId)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(waferId);
        WaferId = waferId;
    }

    public string WaferId { get; }
    public string CarrierId { get; init; } = string.Empty;
    public int OriginSlot { get; init; }
    public string LotId { get; init; } = string.Empty;
    public string OriginLoadPortId { get; init; } = string.Empty;
    public WaferSize Size { get; init; }
    public SubstrateKind Kind { get; init; }
    public WaferProcessState ProcessState { get; set; }
    public string RecipeName { get; set; } = string.Empty;
    public string JobId { get; set; } = string.Empty;

    /// <summary>按设备约定从载具号与槽位号派生晶圆号，便于跨模块统一或还原。</summary>
    public static string DeriveId(string carrierId, int slotNumber) => $"{carrierId}.{slotNumber:00}";

    public override string ToString() => $"{WaferId}({ProcessState})";
}
