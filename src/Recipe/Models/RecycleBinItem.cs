namespace BRAVANIA.Recipe.Models;

/// <summary>
/// 回收站条目（按名称、删除人、删除时间查询）。
/// </summary>
public sealed class RecycleBinItem
{
    /// <summary>条目标识（恢复、彻底删除时使用）。</summary>
    public Guid Id { get; set; }

    /// <summary>条目类型。</summary>
    public string ItemType { get; set; } = string.Empty;

    /// <summary>名称。</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>删除人。</summary>
    public string DeletedBy { get; set; } = string.Empty;

    /// <summary>删除时间。</summary>
    public DateTime DeletedAt { get; set; } = DateTime.Now;
}
