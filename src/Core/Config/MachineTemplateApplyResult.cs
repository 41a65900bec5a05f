/*
 * Template apply result holding only a name, empty by default.
 */
namespace BRAVANIA.Core.Config;

/// <summary>
/// 机型模板应用结果。
/// </summary>
public sealed class MachineTemplateApplyResult
{
    public string Name { get; set; } = string.Empty;
}
