using BRAVANIA.Core.Models;

namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 监控规则目录来源（Config 中的唯一规则目录模型由实现方读取配置后返回）。
/// 规则的作用域（Platform/Equipment/Custom）由目录内每条 <see cref="MonitorRule"/> 自带，UI/引擎均从此推导。
/// </summary>
public interface IMonitorRuleCatalog
{
    /// <summary>
    /// Returns the single catalog that subscribers to MonitorRuleCatalogChangedEvent read from.
    /// </summary>
    MonitorRuleCatalog Load();
}
