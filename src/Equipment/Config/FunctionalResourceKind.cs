/*
 * Kinds of functional resource a slot can hold, each pinned to an explicit numeric value.
 */
namespace BRAVANIA.Equipment.Config;

public enum FunctionalResourceKind
{
    SignalTower = 0,
    VacuumGauge = 1,
    FlowMeter = 2,
    MassFlowController = 3,
    PlasmaPowerSupply = 4,
    Heater = 5,
    Valve = 6,
    Camera = 7,
    Robot = 8,
    Cylinder = 9
}
