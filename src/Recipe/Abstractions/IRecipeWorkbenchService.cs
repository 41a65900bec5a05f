using BRAVANIA.Recipe.Models;

namespace BRAVANIA.Recipe.Abstractions;

/// <summary>配方维护工作台服务接口。</summary>
public interface IRecipeWorkbenchService
{
    /// <summary>查询配方列表。</summary>
    Task<List<RecipeEntity>> ListRecipesAsync(RecipeFilter filter, int page, int pageSize, CancellationToken cancellationToken = default);

    /// <summary>按 ID 查询单个配方。</summary>
    Task<RecipeEntity?> GetRecipeAsync(Guid recipeId, CancellationToken cancellationToken = default);

    /// <summary>按名称或 Key 查询配方。</summary>
    Task<RecipeEntity?> FindRecipeByNameOrKeyAsync(string nameOrKey, CancellationToken cancellationToken = default);

    /// <summary>查询配方所有版本。</summary>
    Task<List<RecipeVersion>> GetRecipeVersionsAsync(Guid recipeId, CancellationToken cancellationToken = default);

    /// <summary>查询指定版本详情。</summary>
    Task<RecipeVersion?> GetRecipeVersionAsync(Guid recipeId, Guid versionId, CancellationToken cancellationToken = default);

    /// <summary>创建新配方。</summary>
    Task<RecipeEntity> CreateRecipeAsync(RecipeEntity recipe, CancellationToken cancellationToken = default);

    /// <summary>更新配方。</summary>
    Task<RecipeEntity?> UpdateRecipeAsync(RecipeEntity recipe, CancellationToken cancellationToken = default);

    /// <summary>保存草稿。</summary>
    Task<RecipeVersion?> SaveDraftAsync(Guid recipeId, RecipeVersion draftVersion, CancellationToken cancellationToken = default);

    /// <summary>生成正式发布版本。</summary>
    Task<RecipeVersion?> ReleaseVersionAsync(Guid recipeId, Guid draftVersionId, string changeNote, CancellationToken cancellationToken = default);

    /// <summary>克隆版本。</summary>
    Task<RecipeVersion?> CloneFromVersionAsync(Guid recipeId, Guid baseVersionId, CancellationToken cancellationToken = default);

    /// <summary>冻结版本。</summary>
    Task<bool> FreezeVersionAsync(Guid recipeId, Guid versionId, CancellationToken cancellationToken = default);

    /// <summary>废弃版本。</summary>
    Task<bool> DeprecateVersionAsync(Guid recipeId, Guid versionId, CancellationToken cancellationToken = default);

    /// <summary>逻辑删除配方。</summary>
    Task<bool> SoftDeleteRecipeAsync(Guid recipeId, string reason, string deletedBy, CancellationToken cancellationToken = default);

    /// <summary>版本对比。</summary>
    Task<VersionDiff?> CompareVersionsAsync(Guid recipeId, Guid versionId1, Guid versionId2, CancellationToken cancellationToken = default);

    /// <summary>导入配方 JSON。</summary>
    Task<RecipeEntity?> ImportRecipeAsync(string jsonData, CancellationToken cancellationToken = default);

    /// <summary>导出配方 JSON。</summary>
    Task<string?> ExportRecipeAsync(Guid recipeId, Guid? versionId = null, CancellationToken cancellationToken = default);
}
