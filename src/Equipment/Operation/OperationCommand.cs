/*
 * Commands checked by operation policy, grouped as production control, manual axis and output
 * actions, flow, recipe, configuration, and mode or control-authority changes.
 */
namespace BRAVANIA.Equipment.Operation;

public enum OperationCommand
{
    StartProduction,
    PauseProduction,
    ResumeProduction,
    StopProduction,
    GoOnline,
    ResetProduction,
    EmergencyStop,

    JogAxis,
    HomeAxis,
    ToggleOutput,

    RunFlowDebug,
    EditFlow,

    EditRecipe,
    ActivateRecipe,

    EditEquipmentConfig,

    SwitchOperationMode,
    TakeControlAuthority,
    ReleaseControlAuthority
}
