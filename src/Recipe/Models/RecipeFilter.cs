/*
 * Nullable query criteria for recipe lists and recycle bin listings, so any criterion can be left
 * unset.
 */
namespace BRAVANIA.Recipe.Models;

/// <summary>查询过滤器。</summary>
public sealed class RecipeFilter
{
    public string? SearchText { get; set; }
    public List<RecipeState>? States { get; set; }
    public List<string>? Keys { get; set; }
    public List<string>? Tags { get; set; }
    public string? ToolModel { get; set; }
    public string? Chamber { get; set; }
    /// <summary>
    /// With UpdatedBefore, this bounds a range on update time; either end may be null.
    /// </summary>
    public DateTime? UpdatedAfter { get; set; }
    public DateTime? UpdatedBefore { get; set; }
}

/// <summary>回收站查询条件。</summary>
public sealed class RecycleBinFilter
{
    public string? SearchText { get; set; }
    public string? DeletedBy { get; set; }
    /// <summary>
    /// With DeletedBefore, this bounds a range on deletion time.
    /// </summary>
    public DateTime? DeletedAfter { get; set; }
    public DateTime? DeletedBefore { get; set; }
}
