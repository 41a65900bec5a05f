/*
 * Immutable records list modules and their hardware slots; each slot item repeats its module's id,
 * key and name next to the component, slot and bound value, so it stands alone.
 */
using BRAVANIA.Equipment.Config;

namespace BRAVANIA.Equipment.Abstractions;

public sealed record EquipmentModuleCatalogItem(
    Guid ModuleId,
    string ModuleKey,
    string Name);

public sealed record EquipmentHardwareSlotCatalogItem(
    Guid SlotId,
    Guid ModuleId,
    string ModuleKey,
    string ModuleName,
    string ComponentName,
    string SlotKey,
    string SlotName,
    HardwareSlotKind Kind,
    string? BoundValue);
