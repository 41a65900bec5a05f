namespace BRAVANIA.Recipe.Models;

/// <summary>版本差异结果。</summary>
public sealed class VersionDiff
{
    /// <summary>版本 1 标识。</summary>
    public Guid VersionId1 { get; set; }

    /// <summary>版本 2 标识。</summary>
    public Guid VersionId2 { get; set; }

    /// <summary>字段级差异列表。</summary>
    public List<FieldDiff> FieldDiffs { get; set; } = new();

    /// <summary>Segment 摘要差异（JSON）。</summary>
    public string SegmentSummary { get; set; } = string.Empty;
}
