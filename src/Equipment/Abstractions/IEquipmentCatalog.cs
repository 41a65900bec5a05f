/*
 * Contract for looking up configured modules and their hardware and functional slots. It
 * translates between module keys and module ids, and from resource references to axis numbers, I/O
 * points and TCP names. Each Try method reports success through its bool result and returns the
 * value through its out parameter.
 */
using BRAVANIA.Core.Resources;

namespace BRAVANIA.Equipment.Abstractions;

public interface IEquipmentCatalog
{
    IReadOnlyList<EquipmentModuleCatalogItem> Modules { get; }

    bool TryResolveModule(string moduleKey, out Guid moduleId);

    bool TryGetModuleKey(Guid moduleId, out string moduleKey);

    IReadOnlyList<EquipmentHardwareSlotCatalogItem> HardwareSlots { get; }

    IReadOnlyList<EquipmentFunctionalSlotCatalogItem> FunctionalSlots { get; }

    /// <summary>
    /// The reference is passed with in, so the callee receives it read-only by reference.
    /// </summary>
    bool TryResolveAxis(in ResourceRef axisRef, out int axisNumber);

    bool TryResolveIo(in ResourceRef ioRef, out int point);

    bool TryResolveTcp(in ResourceRef tcpRef, out string tcpName);
}
