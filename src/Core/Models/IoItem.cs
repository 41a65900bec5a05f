namespace BRAVANIA.Core.Models;

/// <summary>
/// IO 点（模块硬件快照中的一项）。
/// </summary>
public sealed class IoItem
{
    public string Name { get; set; } = string.Empty;
}
