/*
 * Flat result of a license authorization check. It pairs the status and reason with the license
 * identity, expiry, app runtime limits, and the hardware match score against its threshold.
 */
namespace BRAVANIA.Core.Abstractions;

public sealed class LicenseAuthorizationSnapshot
{
    /// <summary>
    /// Starts as MissingLicense with IsAuthorized left false, so a snapshot that is never filled in
    /// is unauthorized.
    /// </summary>
    public LicenseAuthorizationStatus Status { get; set; } = LicenseAuthorizationStatus.MissingLicense;
    public bool IsAuthorized { get; set; }
    public string Reason { get; set; } = string.Empty;
    public string DeviceId { get; set; } = string.Empty;
    public string LicenseId { get; set; } = string.Empty;
    public string CustomerName { get; set; } = string.Empty;
    public DateTime? ExpirationTime { get; set; }
    public long? MaxAppRuntimeSeconds { get; set; }
    public long AccumulatedAppRuntimeSeconds { get; set; }
    public long? RemainingAppRuntimeSeconds { get; set; }
    public int HardwareMatchScore { get; set; }
    public int HardwareMinimumScore { get; set; }
}
