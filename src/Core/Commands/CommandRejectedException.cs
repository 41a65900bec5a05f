/*
 * Defines the rejection error raised for a command, with Warning severity. The command type name
 * and reason are kept both as properties and in the base details dictionary. The public
 * constructor uses code CMD-001. The handler-not-found subclass goes through the protected
 * constructor to pass CMD-002 and a fixed reason.
 */
using BRAVANIA.Core.Exceptions;

namespace BRAVANIA.Core.Commands;

/// <summary>
/// 命令被拒绝时抛出的异常。
/// </summary>
public class CommandRejectedException : BRAVANIAException
{
    public CommandRejectedException(string commandTypeName, string reason)
        : this("CMD-001", commandTypeName, reason)
    {
    }

    protected CommandRejectedException(string errorCode, string commandTypeName, string reason)
        : base(errorCode,
            $"命令 {commandTypeName} 被拒绝: {reason}",
            ErrorSeverity.Warning,
            details: new System.Collections.Generic.Dictionary<string, object>
            {
                ["commandTypeName"] = commandTypeName,
                ["reason"] = reason
            })
    {
        CommandTypeName = commandTypeName;
        Reason = reason;
    }

    public string CommandTypeName { get; }

    public string Reason { get; }
}

/// <summary>
/// 指定命令无 Handler 时构造。
/// </summary>
public sealed class CommandHandlerNotFoundException : CommandRejectedException
{
    public CommandHandlerNotFoundException(string commandTypeName)
        : base("CMD-002", commandTypeName, "未找到 Handler")
    {
    }
}
