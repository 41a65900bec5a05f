namespace BRAVANIA.Recipe.Models;

/// <summary>
/// 配方实体（按名称或 Key 查找，按状态、标签、机型、腔体、更新时间过滤）。
/// </summary>
public sealed class RecipeEntity
{
    /// <summary>配方唯一标识。</summary>
    public Guid Id { get; set; }

    /// <summary>配方名称。</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>配方 Key。</summary>
    public string Key { get; set; } = string.Empty;

    /// <summary>配方状态。</summary>
    public RecipeState State { get; set; }

    /// <summary>标签。</summary>
    public List<string> Tags { get; set; } = new();

    /// <summary>机型。</summary>
    public string ToolModel { get; set; } = string.Empty;

    /// <summary>腔体。</summary>
    public string Chamber { get; set; } = string.Empty;

    /// <summary>更新时间。</summary>
    public DateTime UpdatedAt { get; set; } = DateTime.Now;
}
