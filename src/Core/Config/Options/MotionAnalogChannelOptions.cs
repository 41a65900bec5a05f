namespace BRAVANIA.Core.Config.Options;

/// <summary>
/// 运动卡模拟量通道配置。
/// </summary>
public sealed class MotionAnalogChannelOptions
{
    /// <summary>通道序号</summary>
    public int Channel { get; set; }

    /// <summary>通道名称</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>分辨率位数</summary>
    public int ResolutionBits { get; set; }

    /// <summary>物理量下限</summary>
    public double RangeMin { get; set; }

    /// <summary>物理量上限</summary>
    public double RangeMax { get; set; } = 10.0;
}
