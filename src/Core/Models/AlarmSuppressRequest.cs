/*
 * Operator id, comment and an optional time for suppressing an alarm.
 */
namespace BRAVANIA.Core.Models;

/// <summary>
/// 告警屏蔽请求。
/// </summary>
public sealed class AlarmSuppressRequest
{
    public string OperatorId { get; set; } = string.Empty;
    public string Comment { get; set; } = string.Empty;
    public DateTime? Time { get; set; }
}
