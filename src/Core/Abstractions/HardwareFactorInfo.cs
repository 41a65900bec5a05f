/*
 * Hardware fingerprint factor holding only a name, empty by default.
 */
namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 硬件指纹因子。
/// </summary>
public sealed class HardwareFactorInfo
{
    public string Name { get; set; } = string.Empty;
}
