/*
 * Exception for a failed safety check that always carries a SafetyCheckResult, under error code
 * SAF-001 at Error severity.
 */
using System;
using BRAVANIA.Core.Exceptions;
using BRAVANIA.Core.Models;

namespace BRAVANIA.Core.Models;

/// <summary>
/// 安全违规异常。
/// 当安全检查不通过时抛出。
/// </summary>
public class SafetyViolationException : BRAVANIAException
{
    /// <summary>
    /// 安全检查结果。
    /// </summary>
    public SafetyCheckResult Result { get; }

    /// <summary>
    /// 创建安全违规异常。
    /// </summary>
    public SafetyViolationException(string message)
        : base("SAF-001", message, ErrorSeverity.Error)
    {
        // Without a supplied result, the message is wrapped as a Blocked-level result, so Result
        // is not left null.
        Result = SafetyCheckResult.Denied(message);
    }

    /// <summary>
    /// 创建安全违规异常（带结果）。
    /// </summary>
    public SafetyViolationException(string message, SafetyCheckResult result)
        : base("SAF-001", message, ErrorSeverity.Error)
    {
        // Stored as given; its Message may differ from the exception message.
        Result = result;
    }

    /// <summary>
    /// 创建安全违规异常（带内部异常）。
    /// </summary>
    public SafetyViolationException(string message, Exception innerException)
        : base("SAF-001", message, ErrorSeverity.Error, innerException: innerException)
    {
        Result = SafetyCheckResult.Denied(message);
    }
}
