/*
 * Contract for an overall equipment effectiveness tracker. Device state comes in through
 * SetDeviceState and production through RecordGood and RecordDefect, while planned time and ideal
 * cycle time are settable inputs. PlannedTimeMin is in minutes, whereas the time totals and the
 * ideal cycle time are in seconds.
 */
namespace BRAVANIA.Core.Abstractions;

public interface IOeeService
{
    double OeeValue { get; }
    double Availability { get; }
    double Performance { get; }
    double Quality { get; }

    /// <summary>
    /// 设备开机有效运行的累计秒数
    /// </summary>
    double RunTimeSec { get; }
    double WaitTimeSec { get; }
    double StopTimeSec { get; }
    double AlarmTimeSec { get; }
    
    /// <summary>
    /// 计划生产时间（单位：分钟）。用于分母计算。
    /// </summary>
    double PlannedTimeMin { get; set; }

    /// <summary>
    /// 理想节拍（单位：秒）。生产一件合格品的理想秒数。用于性能计算。
    /// </summary>
    double IdealCycleTimeSec { get; set; }

    double GoodCount { get; }
    double DefectCount { get; }
    double TotalCount { get; }
    void SetDeviceState(OeeDeviceState state);
    void RecordGood(double count = 1.0);
    void RecordDefect(double count = 1.0);
    void Reset();
}
