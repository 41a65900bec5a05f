namespace BRAVANIA.Core.Config;

/// <summary>
/// 配置类型 -> 聚合文件路由（普通配置 + Secret 配置）。
/// </summary>
public interface IConfigService
{
    /// <summary>
    /// 当前聚合配置的 schema 版本。
    /// </summary>
    int SchemaVersion { get; }

    /// <summary>
    /// 读取并绑定配置段。
    /// </summary>
    T Bind<T>() where T : class, new();

    /// <summary>写回配置段；类型值必须可 JSON 序列化。</summary>
    void Update<T>(T value) where T : class, new();

    /// <summary>
    /// 订阅已绑定配置段的变化；释放返回值即取消订阅。
    /// </summary>
    IDisposable Watch<T>(Action<T> onChanged) where T : class, new();
}
