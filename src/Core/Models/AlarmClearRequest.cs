/*
 * Operator id, comment and an optional time for clearing an alarm.
 */
namespace BRAVANIA.Core.Models;

/// <summary>
/// 告警清除请求。
/// </summary>
public sealed class AlarmClearRequest
{
    public string OperatorId { get; set; } = string.Empty;
    public string Comment { get; set; } = string.Empty;
    public DateTime? Time { get; set; }
}
