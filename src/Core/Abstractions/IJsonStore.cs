using BRAVANIA.Core.Config;

namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// JSON 原子文件持久化接口
/// </summary>
public interface IJsonStore
{
    /// <summary>
    /// 读取 JSON 文件并反序列化为指定类型。若文件不存在则返回默认值。
    /// </summary>
    T ReadOrDefault<T>(string path);

    /// <summary>
    /// 以原子方式写入对象到 JSON 文件，防止异常断电导致文件损坏（使用临时文件替换）。
    /// </summary>
    void WriteAtomic<T>(string path, T value);
}
