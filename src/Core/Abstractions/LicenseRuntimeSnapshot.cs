/*
 * Records accumulated and current-session app runtime for one license, its last heartbeat time,
 * and a tamper flag with its reason.
 */
namespace BRAVANIA.Core.Abstractions;

public sealed class LicenseRuntimeSnapshot
{
    public string LicenseId { get; set; } = string.Empty;
    public long AccumulatedAppRuntimeSeconds { get; set; }
    public long CurrentSessionRuntimeSeconds { get; set; }
    public DateTime? LastHeartbeatAtUtc { get; set; }
    public bool IsTampered { get; set; }
    public string TamperReason { get; set; } = string.Empty;
}
