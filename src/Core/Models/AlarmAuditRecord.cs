/*
 * Audit record of one alarm operation: time, alarm id, operation, operator id and comment.
 */
namespace BRAVANIA.Core.Models;

/// <summary>
/// 告警审计记录。
/// </summary>
public sealed class AlarmAuditRecord
{
    public DateTime Time { get; set; }
    public string AlarmId { get; set; } = string.Empty;
    public AlarmAuditOperation Operation { get; set; }
    public string OperatorId { get; set; } = string.Empty;
    public string Comment { get; set; } = string.Empty;
}
