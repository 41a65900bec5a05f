/*
 * Carries one license's identity, type, validity times, fingerprint policy version, optional
 * runtime cap, hardware binding and enabled features.
 */
namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 授权信息实体，代表单次合法激活的凭证记录。
/// </summary>
public class LicenseInfo
{
    public string LicenseId { get; set; } = string.Empty;
    public string CustomerName { get; set; } = string.Empty;
    public LicenseType Type { get; set; }
    public DateTime ActivationTime { get; set; }
    public DateTime IssuedAtUtc { get; set; }
    public DateTime NotBeforeUtc { get; set; }
    public DateTime? ExpirationTime { get; set; }
    public int FingerprintPolicyVersion { get; set; } = 1;
    public long? MaxAppRuntimeSeconds { get; set; }
    /// <summary>
    /// The default! initializer leaves this null until it is assigned, even though the type is
    /// declared non-nullable.
    /// </summary>
    public HardwareBindingInfo HardwareBinding { get; set; } = default!;
    public IReadOnlyList<string> Features { get; set; } = Array.Empty<string>();
}
