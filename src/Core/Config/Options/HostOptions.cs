namespace BRAVANIA.Core.Config.Options;

/// <summary>
/// 宿主基础设施配置（存储根目录、日志级别）。
/// </summary>
[ConfigPath("Host")]
public sealed class HostOptions
{
    /// <summary>存储根目录；相对路径以设置文件所在目录为基准。</summary>
    public string StorageRoot { get; set; } = "data";

    /// <summary>控制台日志最低级别：Debug, Info, Warn, Error。</summary>
    public string LogLevel { get; set; } = "Info";
}
