namespace BRAVANIA.Flow.Models;

/// <summary>
/// 流程模型使用的默认显示文本。
/// </summary>
public static class FlowUiDefaults
{
    /// <summary>新建节点分组的默认标题。</summary>
    public const string DefaultGroupHeader = "分组";

    /// <summary>成功结果的默认消息。</summary>
    public const string SuccessMessage = "执行成功";

    /// <summary>失败结果的默认消息。</summary>
    public const string FailureMessage = "执行失败";

    /// <summary>新建项目的主流程名称。</summary>
    public const string MainFlowName = "Main";
}
