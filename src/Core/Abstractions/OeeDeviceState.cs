/*
 * Classifies device time for OEE statistics into five fixed-valued states.
 */
namespace BRAVANIA.Core.Abstractions;

/// <summary>OEE 统计用的设备状态。</summary>
public enum OeeDeviceState
{
    Idle = 0,
    Running = 1,
    WaitingMaterial = 2,
    Maintenance = 3,
    Alarm = 4
}
