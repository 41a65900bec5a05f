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
