/*
 * One template hit: center position, rotation, scale and the score by which hits are ranked.
 */
namespace BRAVANIA.Vision.Models;

/// <summary>
/// 模板匹配结果。X、Y 为匹配区域中心。
/// </summary>
public sealed class MatchResult
{
    public double X { get; set; }

    public double Y { get; set; }

    public double Angle { get; set; }

    public double Scale { get; set; }

    public double Score { get; set; }
}
