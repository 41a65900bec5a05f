namespace BRAVANIA.Recipe.Models;

/// <summary>
/// 配方字段定义。
/// </summary>
public sealed class RecipeField
{
    /// <summary>字段名称。</summary>
    public string Name { get; set; } = string.Empty;
}
