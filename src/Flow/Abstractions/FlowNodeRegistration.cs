using System;
using System.Drawing;

namespace BRAVANIA.Flow.Abstractions;

/// <summary>
/// 单个节点类型的注册描述（NodeType / Group / DisplayName / 图标等）。
/// </summary>
public sealed class FlowNodeRegistration
{
    /// <summary>
    /// 节点类型标识（如 "Delay"、"Counter"、"WaferGetter"）。
    /// </summary>
    public string NodeType { get; set; } = string.Empty;

    /// <summary>
    /// 节点所属分组（如 "Flow Control"、"Hardware"、"Self-define"）。
    /// </summary>
    public string Group { get; set; } = string.Empty;

    /// <summary>
    /// 节点显示名（用于 UI 工具箱与日志）。
    /// </summary>
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// 节点运行时类型（通常是 <see cref="BRAVANIA.Flow.Abstractions.FlowNodeBase"/> 的派生类）。
    /// </summary>
    public Type ClrType { get; set; } = typeof(object);

    /// <summary>
    /// 图标文件名（如 "Delay.ico"）。
    /// </summary>
    public string? Icon { get; set; }

    /// <summary>
    /// 图标图像。
    /// </summary>
    public Image? IconImage { get; set; }
}
