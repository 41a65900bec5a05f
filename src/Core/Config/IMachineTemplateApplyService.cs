/*
 * Separates previewing a machine template from applying it; ApplyAsync takes a flags scope so
 * hardware and the equipment tree can be applied separately or together.
 */
namespace BRAVANIA.Core.Config;

/// <summary>
/// 设备模板显式应用边界：预览与实际应用。
/// </summary>
public interface IMachineTemplateApplyService
{
    MachineTemplateApplyPreview CreatePreview();

    Task<MachineTemplateApplyResult> ApplyAsync(
        MachineTemplateApplyScope scope = MachineTemplateApplyScope.All,
        CancellationToken cancellationToken = default);
}

[Flags]
public enum MachineTemplateApplyScope
{
    None = 0,
    Hardware = 1 << 0,
    EquipmentTree = 1 << 1,
    All = Hardware | EquipmentTree
}
