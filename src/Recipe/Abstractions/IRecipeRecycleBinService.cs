using BRAVANIA.Recipe.Models;

namespace BRAVANIA.Recipe.Abstractions;

/// <summary>回收站服务接口。</summary>
public interface IRecipeRecycleBinService
{
    /// <summary>列出回收站条目。</summary>
    Task<List<RecycleBinItem>> ListRecycleBinAsync(string itemType, RecycleBinFilter filter, CancellationToken cancellationToken = default);

    /// <summary>恢复回收站条目。</summary>
    Task<bool> RestoreAsync(Guid itemId, CancellationToken cancellationToken = default);

    /// <summary>硬删除回收站条目。</summary>
    Task<bool> HardDeleteAsync(Guid itemId, CancellationToken cancellationToken = default);

    /// <summary>清理过期条目。</summary>
    Task<int> CleanupExpiredAsync(CancellationToken cancellationToken = default);

    /// <summary>添加配方删除记录到回收站。</summary>
    Task AddRecipeDeletionAsync(Guid recipeId, string recipeName, string deletedBy, string reason, TimeSpan? retention = null, CancellationToken cancellationToken = default);
}
