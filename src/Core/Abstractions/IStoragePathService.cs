using BRAVANIA.Core.Config;

namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 配置/数据/运行状态/历史/日志/备份分区的路径解析服务（ADR-0042）。
/// 具体实现在 Infrastructure 层，以单例注册。
/// </summary>
public interface IStoragePathService
{
    /// <summary>返回配置文件根目录的绝对路径。</summary>
    string GetConfigRootPath();

    /// <summary>
    /// 返回小型 JSON 文件的绝对路径；确保配置目录存在，文件不存在时由调用方负责创建。
    /// </summary>
    string GetJsonFilePath(params string[] segments);

    /// <summary>返回配置目录下的子目录绝对路径，确保目录已创建。</summary>
    string GetDirectoryPath(params string[] segments);

    /// <summary>返回数据分区根目录的绝对路径。</summary>
    string GetDataRootPath();

    /// <summary>返回数据分区下某子路径的绝对路径，确保目录已创建。</summary>
    string GetDataPath(params string[] segments);

    /// <summary>返回运行状态分区（小型读写频繁状态 JSON）下某子路径的绝对路径，确保目录已创建。</summary>
    string GetStatePath(params string[] segments);

    /// <summary>返回历史分区（大型 JSON / SQLite）下某子路径的绝对路径，确保目录已创建。</summary>
    string GetHistoryPath(params string[] segments);

    /// <summary>返回日志分区下某子路径的绝对路径，确保目录已创建。</summary>
    string GetLogsPath(params string[] segments);

    /// <summary>返回备份分区下某子路径的绝对路径，确保目录已创建。</summary>
    string GetBackupPath(params string[] segments);
}
