/*
 * Base exception carrying an error code, a severity and a details dictionary in addition to the
 * message and inner exception.
 */
namespace BRAVANIA.Core.Exceptions;

/// <summary>
/// 平台异常基类：错误码 + 严重级别 + 附加信息。
/// </summary>
public class BRAVANIAException : Exception
{
    public BRAVANIAException(
        string errorCode,
        string message,
        ErrorSeverity severity,
        Exception? innerException = null,
        IDictionary<string, object>? details = null)
        : base(message, innerException)
    {
        ErrorCode = errorCode;
        Severity = severity;
        // A null details argument becomes an empty dictionary, so Details is never null and
        // callers can add entries directly.
        Details = details ?? new Dictionary<string, object>();
    }

    /// <summary>错误码，如 CMD-001。</summary>
    public string ErrorCode { get; }

    /// <summary>严重级别。</summary>
    public ErrorSeverity Severity { get; }

    /// <summary>附加信息。</summary>
    public IDictionary<string, object> Details { get; }
}
