using System;

namespace BRAVANIA.Flow.Abstractions;

/// <summary>
/// Only classes that derive from FlowNodeBase, are not abstract, and carry this attribute enter the
/// catalog.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class FlowNodeAttribute : Attribute
{
    /// <summary>
    /// 唯一标识，用于序列化与跨节点引用（如 "TransferWafer"）
    /// </summary>
    public string NodeType { get; }

    /// <summary>
    /// 分组标识，用于左侧工具箱分类（如 "Machine Control"）
    /// </summary>
    public string Group { get; }

    /// <summary>
    /// 显示名称，用于界面展示（如 "Transfer Wafer"）
    /// </summary>
    public string DisplayName { get; }

    /// <summary>
    /// 图标标识（如 "TransferWafer.ico"）。
    /// </summary>
    public string? Icon { get; set; }

    /// <summary>
    /// 节点与运动控制的默认安全策略。未指定时按分组和节点类型推断。
    /// </summary>
    public FlowNodeSafetyPolicy SafetyPolicy { get; set; } = FlowNodeSafetyPolicy.None;

    /// <summary>
    /// NodeType is the key for serialization and catalog lookup, and it is matched ordinally.
    /// Changing it breaks saved flows that refer to the old value.
    /// </summary>
    public FlowNodeAttribute(string nodeType, string group, string displayName)
    {
        NodeType = nodeType;
        Group = group;
        DisplayName = displayName;
    }
}
