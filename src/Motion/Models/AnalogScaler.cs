/*
 * Converts linearly between raw converter counts and physical values, using a full scale of 2^bits
 * − 1 counts. Each direction has a config overload and a plain-parameter overload with the same
 * guard, and inputs that fail the guard are returned unchanged.
 */
namespace BRAVANIA.Motion.Models;

/// <summary>
/// 模拟量数值转换工具：raw <-> 物理量
/// </summary>
public static class AnalogScaler
{
    /// <summary>
    /// 将原始值转换为物理量
    /// </summary>
    public static double RawToPhysical(double rawValue, AnalogChannelConfig config)
    {
        if (config == null || !config.NeedsConversion)
            return rawValue;

        // For example, 12 bits gives maxLevel 4095, so raw 2047.5 on a 0–10 range gives 5.0. The
        // long shift keeps bit counts from 31 up to 62 from overflowing an int.
        double maxLevel = (1L << config.ResolutionBits) - 1;
        return (rawValue / maxLevel) * (config.RangeMax - config.RangeMin) + config.RangeMin;
    }

    /// <summary>
    /// 将物理量转换为原始值
    /// </summary>
    public static double PhysicalToRaw(double physicalValue, AnalogChannelConfig config)
    {
        if (config == null || !config.NeedsConversion)
            return physicalValue;

        double maxLevel = (1L << config.ResolutionBits) - 1;
        double raw = (physicalValue - config.RangeMin) / (config.RangeMax - config.RangeMin) * maxLevel;
        // Only this direction clamps. For example, 12 V on a 0–10 range at 12 bits gives 4914,
        // which is pinned to 4095, while RawToPhysical extrapolates out-of-range counts.
        return Math.Clamp(raw, 0, maxLevel);
    }

    /// <summary>
    /// 使用原始分辨率和量程参数转换（不依赖 config 对象）
    /// </summary>
    public static double RawToPhysical(double rawValue, int resolutionBits, double rangeMin, double rangeMax)
    {
        if (resolutionBits <= 0 || rangeMax <= rangeMin)
            return rawValue;

        double maxLevel = (1L << resolutionBits) - 1;
        return (rawValue / maxLevel) * (rangeMax - rangeMin) + rangeMin;
    }

    public static double PhysicalToRaw(double physicalValue, int resolutionBits, double rangeMin, double rangeMax)
    {
        if (resolutionBits <= 0 || rangeMax <= rangeMin)
            return physicalValue;

        double maxLevel = (1L << resolutionBits) - 1;
        double raw = (physicalValue - rangeMin) / (rangeMax - rangeMin) * maxLevel;
        return Math.Clamp(raw, 0, maxLevel);
    }
}
