using BRAVANIA.Recipe.Models;

namespace BRAVANIA.Recipe.Abstractions;

/// <summary>配方服务接口，定义配方管理的核心操作。</summary>
public interface IRecipeService
{
    // ==========================================
    // 配方实体管理
    // ==========================================

    /// <summary>加载指定配方。</summary>
    /// <param name="recipeName">配方名称。</param>
    /// <param name="ct">取消令牌。</param>
    /// <returns>配方实体，不存在时返回 null。</returns>
    Task<RecipeEntity?> LoadAsync(string recipeName, CancellationToken ct = default);

    /// <summary>加载配方的当前版本。</summary>
    /// <param name="recipeName">配方名称。</param>
    /// <param name="ct">取消令牌。</param>
    /// <returns>当前版本实体，不存在时返回 null。</returns>
    Task<RecipeVersion?> LoadCurrentVersionAsync(string recipeName, CancellationToken ct = default);

    /// <summary>删除指定配方。</summary>
    /// <param name="recipeName">配方名称。</param>
    /// <param name="ct">取消令牌。</param>
    /// <returns>是否删除成功。</returns>
    Task<bool> DeleteAsync(string recipeName, CancellationToken ct = default);

    /// <summary>获取所有配方名称列表。</summary>
    IReadOnlyList<string> GetRecipeNames();

    // ==========================================
    // 配方切换
    // ==========================================

    /// <summary>切换到指定配方。</summary>
    /// <param name="recipeName">配方名称。</param>
    /// <param name="ct">取消令牌。</param>
    /// <returns>切换是否成功。</returns>
    Task<bool> SwitchRecipeAsync(string recipeName, CancellationToken ct = default);

    /// <summary>获取当前切换的配方名称。</summary>
    string CurrentRecipeName { get; }

    // ==========================================
    // 配方字段定义
    // ==========================================

    /// <summary>获取配方字段定义列表。</summary>
    IReadOnlyList<RecipeField> GetFieldDefinitions();

    // ==========================================
    // 配方操作
    // ==========================================

    /// <summary>复制配方。</summary>
    Task<bool> CopyAsync(string sourceName, string targetName, CancellationToken ct = default);

    /// <summary>导入配方。</summary>
    Task<bool> ImportAsync(string filePath, CancellationToken ct = default);

    /// <summary>导出配方。</summary>
    Task<bool> ExportAsync(string recipeName, string filePath, CancellationToken ct = default);

    // ==========================================
    // 版本对比
    // ==========================================

    /// <summary>对比两个配方版本。</summary>
    Task<IReadOnlyList<FieldDiff>> CompareAsync(string recipeName1, string recipeName2, CancellationToken ct = default);
}
