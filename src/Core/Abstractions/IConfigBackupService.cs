namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 配置备份与恢复契约。<br/>
/// 抽象层中立：仅引用 <see cref="ConfigBackupInfo"/>（纯数据）与 ambient context，
/// 不暴露配置实体或序列化器等传输类型。
/// </summary>
public interface IConfigBackupService
{
    /// <summary>
    /// 为给定路径创建一份串行化的备份并返回备份文件路径。<br/>
    /// <paramref name="filePath"/> 可为键（如 "rules.json"）或绝对路径；
    /// <paramref name="maxBackups"/> 为最大保留个数，超出时淘汰最旧的文件。
    /// </summary>
    Task<string> CreateBackupAsync(string filePath, int maxBackups = 10, CancellationToken cancellationToken = default);

    /// <summary>
    /// 列出目标路径对应的所有备份，按创建时间倒序排列。
    /// </summary>
    Task<IReadOnlyList<ConfigBackupInfo>> ListBackupsAsync(string filePath, CancellationToken cancellationToken = default);

    /// <summary>
    /// 从指定备份文件還原配置。必要时会在还原前先创建一份当前配置的安全备份以确保可回退。
    /// </summary>
    Task<bool> RestoreFromBackupAsync(string filePath, string backupPath, CancellationToken cancellationToken = default);
}
