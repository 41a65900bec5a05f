/*
 * Template apply preview holding only a name, empty by default.
 */
namespace BRAVANIA.Core.Config;

/// <summary>
/// 机型模板应用预览。
/// </summary>
public sealed class MachineTemplateApplyPreview
{
    public string Name { get; set; } = string.Empty;
}
