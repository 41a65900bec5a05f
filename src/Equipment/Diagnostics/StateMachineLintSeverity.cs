namespace BRAVANIA.Equipment.Diagnostics;

/// <summary>
/// State machine lint 诊断级别。
/// </summary>
public enum StateMachineLintSeverity
{
    /// <summary>信息提示。</summary>
    Info,

    /// <summary>风险提示，应确认但不一定阻断。</summary>
    Warning,

    /// <summary>结构错误，应阻断发布。</summary>
    Error
}
