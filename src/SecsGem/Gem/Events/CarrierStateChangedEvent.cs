/*
 * Immutable event payloads derived from BRAVANIAEventBase, each copying its primary-constructor
 * arguments into get-only properties when it is built. They report changes to process state,
 * material location and state, carrier and load-port state, and equipment-constant values.
 * Carrier, material and load-port states travel as free strings, so nothing here restricts their
 * values.
 */
namespace BRAVANIA.SecsGem.Gem.Events;

using BRAVANIA.Core.Events;

public sealed class ProcessStateChangedEvent(Models.GemProcessState state, string processProgramId, string reason) : BRAVANIAEventBase
{
    /// <summary>
    /// Process state is the one typed enum here, while the material and carrier events carry their
    /// states as strings.
    /// </summary>
    public Models.GemProcessState State { get; } = state;
    public string ProcessProgramId { get; } = processProgramId;
    public string Reason { get; } = reason;
}

public sealed class MaterialStateChangedEvent(
    string materialId,
    string location,
    string state,
    string carrierId,
    string slotMap,
    string trackingSource) : BRAVANIAEventBase
{
    public string MaterialId { get; } = materialId;
    public string Location { get; } = location;
    public string State { get; } = state;
    public string CarrierId { get; } = carrierId;
    public string SlotMap { get; } = slotMap;
    public string TrackingSource { get; } = trackingSource;
}

public sealed class CarrierStateChangedEvent(
    string loadPortId,
    string carrierId,
    string slotMap,
    string carrierState,
    string loadPortState,
    bool readSucceeded,
    bool isCleared = false) : BRAVANIAEventBase
{
    public string LoadPortId { get; } = loadPortId;
    public string CarrierId { get; } = carrierId;
    public string SlotMap { get; } = slotMap;
    public string CarrierState { get; } = carrierState;
    public string LoadPortState { get; } = loadPortState;
    public bool ReadSucceeded { get; } = readSucceeded;
    /// <summary>
    /// isCleared defaults to false, so only callers that pass true mark the event as cleared.
    /// </summary>
    public bool IsCleared { get; } = isCleared;
}

public sealed class SecsGemEquipmentConstantValueChangedEvent(uint ecId, string currentValue) : BRAVANIAEventBase
{
    public uint EcId { get; } = ecId;

    /// <summary>
    /// The new value arrives as a string, which matches the string-typed CurrentValue on the
    /// equipment constant definition.
    /// </summary>
    public string CurrentValue { get; } = currentValue;
}

/// <summary>
/// The semicolon body declares a class with no members of its own, so the event carries nothing
/// beyond what the base provides.
/// </summary>
public sealed class SecsGemDefinitionsChangedEvent : BRAVANIAEventBase;
