namespace BRAVANIA.Core.Exceptions;

/// <summary>
/// 错误严重级别。
/// </summary>
public enum ErrorSeverity
{
    /// <summary>提示/忽略（日志即可）</summary>
    Info = 0,
    /// <summary>警告（UI 显示，告警）</summary>
    Warning = 1,
    /// <summary>错误</summary>
    Error = 2,
    /// <summary>致命（停机/复位）</summary>
    Critical = 3
}
