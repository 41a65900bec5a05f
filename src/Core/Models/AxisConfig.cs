/*
 * Axis configuration holding only a name, empty by default.
 */
namespace BRAVANIA.Core.Models;

/// <summary>
/// 轴配置（模块硬件快照中的一项）。
/// </summary>
public sealed class AxisConfig
{
    public string Name { get; set; } = string.Empty;
}
