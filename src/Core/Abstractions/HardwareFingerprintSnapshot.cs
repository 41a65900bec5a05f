namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 当一次解析硬件的完整快照，包含原始环境数据。
/// </summary>
public sealed class HardwareFingerprintSnapshot
{
    /// <summary>
    /// The identifier is in URL-safe Base64. The hash is 64 hex characters, which is the length of
    /// a SHA-256 digest.
    /// </summary>
    public string DeviceId { get; set; } = string.Empty; // Base64 URL-Safe
    public string FingerprintHash { get; set; } = string.Empty; // 64 char SHA256 hex
    /// <summary>
    /// Records which fingerprint policy produced the factors. It starts at 1.
    /// </summary>
    public int PolicyVersion { get; set; } = 1;

    /// <summary>
    /// 用于调试或设备指纹判定时，包含因子详情
    /// </summary>
    public IReadOnlyList<HardwareFactorInfo> Factors { get; set; } = Array.Empty<HardwareFactorInfo>();
}
