/*
 * Holds the fingerprint hash and minimum score that a license's hardware binding is checked
 * against.
 */
namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 主機指紋綁定資訊。
/// </summary>
public sealed class HardwareBindingInfo
{
    public string FingerprintHash { get; set; } = string.Empty;
    /// <summary>
    /// The initializer sets 70, so an instance built without assigning this property requires 70.
    /// </summary>
    public int MinimumScore { get; set; } = 70;

    /// <summary>
    /// 不可变池化当时的独立权重因子快照。
    /// 授权器不应再引用任何外部在线的可变字典状态，以确保历史结算流水完美防漂移。
    /// </summary>
    public IReadOnlyList<HardwareFactorBindingInfo> Factors { get; set; } = Array.Empty<HardwareFactorBindingInfo>();
}
