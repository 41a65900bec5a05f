namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 配置盘的空间健康分级服务（ADR-0042）。
/// 具体实现在 Infrastructure 层，以单例注册。
/// </summary>
public interface IStorageHealthService
{
    /// <summary>当前健康等级。</summary>
    StorageHealthLevel Level { get; }

    /// <summary>可用空间字节数。</summary>
    long FreeBytes { get; }
}

/// <summary>存储空间健康等级。</summary>
public enum StorageHealthLevel
{
    /// <summary>
    /// Numeric values are explicit and rise with severity, so levels can be compared with &lt; and
    /// &gt;, and Exhausted is the worst.
    /// </summary>
    Normal = 0,
    Warning = 1,
    Critical = 2,
    Exhausted = 3
}
