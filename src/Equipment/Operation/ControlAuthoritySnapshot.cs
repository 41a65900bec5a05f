namespace BRAVANIA.Equipment.Operation;

/// <summary>控制权快照。</summary>
public sealed record ControlAuthoritySnapshot(
    ControlMode Mode,
    string? Owner = null,
    string? Reason = null,
    DateTimeOffset? UpdatedAt = null)
{
    /// <summary>本地控制权默认快照。</summary>
    public static ControlAuthoritySnapshot Local { get; } = new(ControlMode.Local);
}
