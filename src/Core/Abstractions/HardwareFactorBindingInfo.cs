/*
 * Hardware binding factor holding only a name, empty by default.
 */
namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 硬件绑定因子。
/// </summary>
public sealed class HardwareFactorBindingInfo
{
    public string Name { get; set; } = string.Empty;
}
