namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 单个配置备份的元信息（无业务依赖，纯数据）。
/// </summary>
/// <param name="Path">备份文件绝对路径。</param>
/// <param name="CreatedAt">备份创建时间（本地时）。</param>
/// <param name="SizeBytes">文件字节大小。</param>
public sealed record ConfigBackupInfo(string Path, DateTime CreatedAt, long SizeBytes);
