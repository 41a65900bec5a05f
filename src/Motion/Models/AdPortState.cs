using BRAVANIA.Motion.Abstractions;

namespace BRAVANIA.Motion.Models;

/// <summary>
/// AD端口状态
/// </summary>
public class AdPortState : IAdPort
{
    /// <summary>
    /// Value holds a voltage, per the Value comment.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// 端口值（电压）
    /// </summary>
    public double Value { get; set; }

    /// <summary>
    /// 端口索引
    /// </summary>
    public int Index { get; set; }
}
