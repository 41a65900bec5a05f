namespace BRAVANIA.Recipe.Models;

/// <summary>配方状态枚举。</summary>
public enum RecipeState
{
    /// <summary>草稿状态，可编辑。</summary>
    Draft,
    /// <summary>已发布状态。</summary>
    Released,
    /// <summary>已冻结状态，不可编辑。</summary>
    Frozen,
    /// <summary>已废弃状态。</summary>
    Deprecated,
    /// <summary>已删除状态。</summary>
    Deleted,
}
