/*
 * Immutable record that pairs a functional slot with its owning module and component, its resource
 * kind and its model id.
 */
using BRAVANIA.Equipment.Config;

namespace BRAVANIA.Equipment.Abstractions;

public sealed record EquipmentFunctionalSlotCatalogItem(
    Guid SlotId,
    Guid ModuleId,
    string ModuleKey,
    string ModuleName,
    string ComponentName,
    string SlotKey,
    string SlotName,
    FunctionalResourceKind Kind,
    string ModelId);
