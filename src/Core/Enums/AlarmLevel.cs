/*
 * Severity scale numbered from Info 0 to Fatal 4, so levels compare by their numeric order.
 */
namespace BRAVANIA.Core.Enums;

public enum AlarmLevel
{
    Info = 0,
    Warning = 1,
    Error = 2,
    Critical = 3,
    Fatal = 4
}
