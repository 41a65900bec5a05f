/*
 * Declares the offline license contract plus two enums, one for license tiers and one for the
 * result of a license check. Implementations expose the current state through properties and
 * snapshots; ValidateAsync rechecks the installed license and ActivateAsync takes a new license
 * key, each returning a bool.
 */
namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 核心层的许可授权契约（离线 RSA 体系）。应用启动时校验许可、取授权快照、激活新许可。
/// 具体实现在 Infrastructure 层：
/// OfflineLicenseTokenService（离线许可证校验）。
/// </summary>
public interface ITokenService
{
    /// <summary>当前是否已授权（许可证有效）。</summary>
    bool IsAuthorized { get; }

    /// <summary>授权有效期（null 表示未授权或永久有效）。</summary>
    DateTime? ExpirationTime { get; }

    /// <summary>当前设备指纹。</summary>
    string DeviceId { get; }

    /// <summary>当前许可状态枚举。</summary>
    LicenseAuthorizationStatus Status { get; }

    /// <summary>离线许可授权快照（授权状态、硬件指纹、有效期、运行时账本等）。</summary>
    LicenseAuthorizationSnapshot CurrentSnapshot { get; }

    /// <summary>当前设备的硬件指纹快照。</summary>
    HardwareFingerprintSnapshot HardwareFingerprint { get; }

    /// <summary>许可运行时快照（运行时间账本与剩余额度）。</summary>
    LicenseRuntimeSnapshot RuntimeSnapshot { get; }

    /// <summary>校验当前许可证（用于后台定期巡检）。</summary>
    Task<bool> ValidateAsync(CancellationToken ct = default);

    /// <summary>激活一个新的离线许可证（替换或首次安装时使用）。</summary>
    Task<bool> ActivateAsync(string licenseKey, CancellationToken ct = default);

    /// <summary>返回当前的许可信息。</summary>
    LicenseInfo GetLicenseInfo();
}

// ============================================================
// enums
// ============================================================

public enum LicenseType
{
    /// <summary>
    /// Values are explicit, so any persisted integer keeps its meaning if members are reordered.
    /// </summary>
    Trial = 0,
    Standard = 1,
    Professional = 2,
    Enterprise = 3
}

/// <summary>
/// Valid is the only member that names no failure; each other member names one reason a license is
/// rejected, from no license at all to a validity window that has not started.
/// </summary>
public enum LicenseAuthorizationStatus
{
    Valid = 0,
    MissingLicense = 1,
    InvalidLicenseFormat = 2,
    InvalidSignature = 3,
    HardwareMismatch = 4,
    RuntimeExceeded = 5,
    ExpiredByDate = 6,
    TamperedRuntimeLedger = 7,
    NotYetValid = 8
}
