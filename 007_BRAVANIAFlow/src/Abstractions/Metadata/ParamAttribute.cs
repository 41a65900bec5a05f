using System;
using BRAVANIA.Core.Resources;

namespace BRAVANIA.Flow.Abstractions.Metadata;

/// <summary>
/// 参数属性标记。在节点类的公共属性上使用此 Attribute，
/// 可将该属性声明为节点可见参数，并指定标签、分组、类型、Resource 绑定及选项来源等元数据。
/// 该元数据会在 NodeMetadataCatalog 扫描时被读取，构建 ParamDescriptor 供编辑器生成参数面板。
/// </summary>
[AttributeUsage(AttributeTargets.Property, Inherited = true)]
public sealed class ParamAttribute : Attribute
{
    /// <summary>
    /// 参数面板中显示的标签文本。
    /// </summary>
    public string Label { get; }

    /// <summary>
    /// 参数所属分组名称，用于在面板中分组折叠显示。默认为 "General"。
    /// </summary>
    public string Group { get; init; } = "General";

    /// <summary>
    /// 同一分组内的排序序号，越小越靠前。
    /// </summary>
    public int Order { get; init; }

    /// <summary>
    /// 参数类型，决定编辑器控件类型。
    /// </summary>
    public ParamKind Kind { get; init; } = ParamKind.String;

    /// <summary>
    /// 绑定为硬件资源时的 ResourceKind。
    /// </summary>
    public ResourceKind Resource { get; init; }

    /// <summary>
    /// 绑定为自定义引用类型（Kind=Reference 时使用），如 "MotionProfile"、"CCDVision"。
    /// </summary>
    public string? TargetType { get; init; }

    /// <summary>
    /// 指向另一个属性名，用于根据该属性的选中项动态决定目标资源类型。
    /// </summary>
    public string? TargetTypeFrom { get; init; }

    /// <summary>
    /// 选项提供者名称，用于需要运行时动态加载选项的场景。
    /// 会由 IParamOptionsProviderRegistry 解析为具体的 IParamOptionsProvider 实现。
    /// </summary>
    public string? OptionsProvider { get; init; }

    /// <summary>
    /// 条件显示表达式，留给 UI 动态显隐。使用简易表达式如 "PollingMode == Set"。
    /// </summary>
    public string? VisibleWhen { get; init; }

    /// <summary>
    /// 参数说明悬浮提示，用于在参数面板中显示参数用途说明。
    /// </summary>
    public string? Description { get; init; }

    /// <summary>
    /// 是否必填。
    /// </summary>
    public bool Required { get; init; }

    /// <summary>
    /// 是否只读，若为 true 则参数面板中该字段不可编辑。
    /// </summary>
    public bool ReadOnly { get; init; }

    /// <summary>
    /// The label is the only required argument. Every other setting is an optional init property
    /// with the defaults shown above.
    /// </summary>
    public ParamAttribute(string label) => Label = label;
}
