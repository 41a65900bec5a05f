using System;

namespace BRAVANIA.Flow.Abstractions;

/// <summary>
/// 流程端口，表示节点的输入或输出连接点。
/// </summary>
public class FlowPort : IFlowPort
{
    /// <summary>
    /// 端口名称，用于 NextPortName 跳转与可视化端口绑定。
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// 端口所承载的数据类型（object 表示任意类型）。
    /// </summary>
    public Type DataType { get; }

    /// <summary>
    /// 是否为必须端口。
    /// </summary>
    public bool IsRequired { get; }

    /// <summary>
    /// 端口上承载的运行时数据。
    /// </summary>
    public object? Value { get; set; }

    /// <summary>
    /// 构造一个流程端口。
    /// </summary>
    /// <param name="name">端口名称，用于跳转与绑定。</param>
    /// <param name="dataType">端口数据类型，传入 <c>typeof(object)</c> 表示任意类型。</param>
    /// <param name="isRequired">是否为必须端口，默认 false。</param>
    public FlowPort(string name, Type dataType, bool isRequired = false)
    {
        // Name is the key that NextPortName and the editor bindings match against, so renaming a
        // port breaks saved routes and links.
        Name = name;
        // typeof(object) marks a port that carries any type.
        DataType = dataType;
        IsRequired = isRequired;
    }
}
