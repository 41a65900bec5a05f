namespace BRAVANIA.Motion.Trajectory;

/// <summary>
/// 轨迹服务接口。
/// </summary>
public interface ITrajectoryService
{
    /// <summary>从配置加载轨迹。</summary>
    void Load();

    /// <summary>保存轨迹到配置。</summary>
    void Save();

    /// <summary>获取全部轨迹（按名称索引）。</summary>
    IReadOnlyDictionary<string, Trajectory> GetTrajectories();

    /// <summary>列出全部轨迹。</summary>
    IReadOnlyList<Trajectory> ListTrajectories();

    /// <summary>按名称获取轨迹。</summary>
    Trajectory? GetTrajectory(string name);

    /// <summary>按 ID 获取轨迹。</summary>
    Trajectory? GetTrajectory(Guid trajId);

    /// <summary>添加轨迹。</summary>
    void AddTrajectory(Trajectory trajectory);

    /// <summary>按名称移除轨迹。</summary>
    bool RemoveTrajectory(string name);

    /// <summary>按 ID 移除轨迹。</summary>
    bool RemoveTrajectory(Guid trajId);

    /// <summary>更新轨迹。</summary>
    void UpdateTrajectory(Trajectory trajectory);
}
