/*
 * Resolves storage paths under one root: a config folder plus one folder per StorageZone, created
 * on demand. Directory getters create the whole path, while file getters create only the parent
 * directory of the combined path. Every call touches the file system again.
 */
using BRAVANIA.Core.Abstractions;

namespace BRAVANIA.Core.Config;

/// <summary>分区路径解析来源。</summary>
public enum StoragePathSource
{
    /// <summary>
    /// Explicit values so the recorded source stays stable when persisted or logged.
    /// </summary>
    Configured = 0,
    Environment = 1,
    Packaged = 2,
    DefaultDrive = 3,
    Fallback = 4
}

/// <summary>存储分区类型（ADR-0042）。</summary>
public enum StorageZone
{
    /// <summary>数据（工程/配方等用户可见产物）。</summary>
    Data,
    /// <summary>运行状态（小型读写频繁状态 JSON）。</summary>
    State,
    /// <summary>历史（大型 JSON / SQLite）。</summary>
    History,
    /// <summary>日志（文本日志）。</summary>
    Logs,
    /// <summary>备份。</summary>
    Backup
}

/// <summary>
/// 分区路径解析：根目录下 config / data / state / history / logs / backup 各一个目录。
/// 文件路径只创建其父目录。
/// </summary>
public sealed class StoragePathService(string rootPath) : IStoragePathService
{
    /// <summary>
    /// A relative root is resolved against the working directory once, at construction, so later
    /// working-directory changes do not move storage.
    /// </summary>
    private readonly string _root = Path.GetFullPath(rootPath);

    public string GetConfigRootPath() => EnsureDirectory(Path.Combine(_root, "config"));

    public string GetJsonFilePath(params string[] segments) => FilePath(GetConfigRootPath(), segments);

    public string GetDirectoryPath(params string[] segments)
        => EnsureDirectory(Path.Combine([GetConfigRootPath(), .. segments]));

    public string GetDataRootPath() => ZoneRoot(StorageZone.Data);

    public string GetDataPath(params string[] segments) => FilePath(ZoneRoot(StorageZone.Data), segments);

    public string GetStatePath(params string[] segments) => FilePath(ZoneRoot(StorageZone.State), segments);

    public string GetHistoryPath(params string[] segments) => FilePath(ZoneRoot(StorageZone.History), segments);

    public string GetLogsPath(params string[] segments) => FilePath(ZoneRoot(StorageZone.Logs), segments);

    public string GetBackupPath(params string[] segments) => FilePath(ZoneRoot(StorageZone.Backup), segments);

    /// <summary>
    /// Folder names come from the enum member names lowercased, e.g. History gives "history", so
    /// renaming a member moves its folder.
    /// </summary>
    private string ZoneRoot(StorageZone zone) => EnsureDirectory(Path.Combine(_root, zone.ToString().ToLowerInvariant()));

    private static string FilePath(string zoneRoot, string[] segments)
    {
        string path = Path.Combine([zoneRoot, .. segments]);
        // With segments "a", "b.json", this creates zoneRoot/a and returns zoneRoot/a/b.json.
        EnsureDirectory(Path.GetDirectoryName(path)!);
        return path;
    }

    private static string EnsureDirectory(string path)
    {
        // CreateDirectory also creates missing intermediate directories and does nothing if the
        // directory already exists, so repeated calls are harmless.
        Directory.CreateDirectory(path);
        return path;
    }
}
