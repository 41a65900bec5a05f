using BRAVANIA.Core.Enums;

namespace BRAVANIA.Core.Config.Options;

/// <summary>
/// 运动卡数字 IO 通道配置。
/// </summary>
public sealed class MotionIoChannelOptions
{
    /// <summary>通道序号（0 起始）</summary>
    public int Index { get; set; }

    /// <summary>通道名称</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>信号极性</summary>
    public SignalPolarity Polarity { get; set; }
}
