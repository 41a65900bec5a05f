/*
 * Holds the resolution and range of one analog channel. Conversion applies only when
 * ResolutionBits is positive and RangeMax exceeds RangeMin, so the default of zero bits disables
 * it.
 */
namespace BRAVANIA.Motion.Models;

public class AnalogChannelConfig
{
    public int Channel { get; set; }
    public int ResolutionBits { get; set; }
    public double RangeMin { get; set; }
    public double RangeMax { get; set; } = 10.0;
    public string Unit { get; set; } = "V";

    /// <summary>
    /// 是否需要模数转换（配置了分辨率和量程才能转换）
    /// </summary>
    public bool NeedsConversion => ResolutionBits > 0 && RangeMax > RangeMin;
}
