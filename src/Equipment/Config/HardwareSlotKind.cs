/*
 * Kinds of hardware slot; the six values parallel the six resource lists on IComponent.
 */
namespace BRAVANIA.Equipment.Config;

public enum HardwareSlotKind
{
    Axis,
    Di,
    Do,
    Ai,
    Ao,
    Tcp
}
