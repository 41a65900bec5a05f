namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 设备时间服务：运行时间、周期计数、节拍统计。
/// 语义文档：docs/design-constitution/time-and-performance-metrics.md。
/// 具体实现在 Devices 层，以单例注册。
/// </summary>
public interface ITimeService
{
    /// <summary>统计开始时间（自上次统计重置起）。</summary>
    DateTime StartTime { get; }

    /// <summary>本次统计已运行时间：DateTime.Now - StartTime。</summary>
    TimeSpan RunningTime { get; }

    /// <summary>当前周期时间（毫秒）。</summary>
    double CurrentCtMs { get; }

    /// <summary>平均周期时间（毫秒）。</summary>
    double AverageCtMs { get; }

    /// <summary>最小周期时间（毫秒）。</summary>
    double MinCtMs { get; }

    /// <summary>最大周期时间（毫秒）。</summary>
    double MaxCtMs { get; }

    /// <summary>本次统计周期计数。</summary>
    long CycleCount { get; }

    /// <summary>开始一个周期计时。</summary>
    void StartCycle();

    /// <summary>结束一个周期计时。</summary>
    void EndCycle();

    /// <summary>重置统计。</summary>
    void ResetStatistics();

    /// <summary>UPH = 3600 / AverageCt。</summary>
    double GetUph();
}
