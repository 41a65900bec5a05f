namespace BRAVANIA.Core.Models;

/// <summary>
/// 模块信息。
/// </summary>
public sealed class ModuleInfo
{
    public string Name { get; set; } = string.Empty;
}
