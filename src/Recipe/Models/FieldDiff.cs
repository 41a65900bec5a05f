namespace BRAVANIA.Recipe.Models;

/// <summary>
/// 字段级差异。
/// </summary>
public sealed class FieldDiff
{
    /// <summary>字段名称。</summary>
    public string FieldName { get; set; } = string.Empty;

    /// <summary>版本 1 中的值。</summary>
    public string? Value1 { get; set; }

    /// <summary>版本 2 中的值。</summary>
    public string? Value2 { get; set; }
}
