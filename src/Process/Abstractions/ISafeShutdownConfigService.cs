using BRAVANIA.Process.Models;

namespace BRAVANIA.Process.Abstractions;

/// <summary>安全关闭配置读取接口。</summary>
public interface ISafeShutdownConfigService
{
    /// <summary>获取当前安全关闭配置。</summary>
    SafeShutdownConfig GetConfig();
}
