/*
 * Several template hits; Matches defaults to an empty list rather than null.
 */
namespace BRAVANIA.Vision.Models;

/// <summary>
/// 多目标匹配结果，按得分从高到低。
/// </summary>
public sealed class MultiMatchResult
{
    public IReadOnlyList<MatchResult> Matches { get; set; } = [];
}
