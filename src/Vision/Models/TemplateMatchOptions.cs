/*
 * Multi-target matching thresholds: minimum score, hit limit and allowed overlap, defaulting to
 * 0.5, 10 and 0.5.
 */
namespace BRAVANIA.Vision.Models;

/// <summary>
/// 模板匹配选项，默认值同 ITemplateMatchingAlgorithm.MatchMultiple。
/// </summary>
public sealed class TemplateMatchOptions
{
    public double MinScore { get; set; } = 0.5;

    public int MaxCount { get; set; } = 10;

    public double MaxOverlap { get; set; } = 0.5;
}
