/*
 * Describes one stored version of a recipe, keyed by VersionId and linked to its recipe through
 * RecipeId. Its parameters are kept as a JSON snapshot that starts as an empty object. Optional
 * ids record the version it was cloned from and the process it is bound to.
 */
namespace BRAVANIA.Recipe.Models;

/// <summary>
/// 配方版本实体，存储版本历史记录。
/// </summary>
public sealed class RecipeVersion
{
    /// <summary>版本唯一标识。</summary>
    public Guid VersionId { get; set; }

    /// <summary>所属配方标识。</summary>
    public Guid RecipeId { get; set; }

    /// <summary>版本号。</summary>
    public string VersionNo { get; set; } = string.Empty;

    /// <summary>版本状态（Draft/Released/Frozen/Deprecated）。</summary>
    public RecipeState State { get; set; }

    /// <summary>变更说明。</summary>
    public string ChangeNote { get; set; } = string.Empty;

    /// <summary>参数快照 JSON。</summary>
    public string DataJson { get; set; } = "{}";

    /// <summary>基于哪个版本生成（克隆时使用）。</summary>
    public Guid? BaseVersionId { get; set; }

    /// <summary>绑定的工艺 ID。</summary>
    public Guid? ProcessId { get; set; }

    /// <summary>绑定的工艺版本 ID。</summary>
    public Guid? ProcessVersionId { get; set; }

    /// <summary>创建时间。</summary>
    public DateTime CreatedAt { get; set; } = DateTime.Now;

    /// <summary>创建人。</summary>
    public string CreatedBy { get; set; } = string.Empty;

    /// <summary>
    /// Returns VersionNo alone, which is empty until it is set.
    /// </summary>
    public override string ToString() => VersionNo;
}
