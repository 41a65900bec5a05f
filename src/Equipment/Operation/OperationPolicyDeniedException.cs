/*
 * Raised when a policy denies a command. It keeps the command and the full decision, and the
 * message combines the command, reason code and decision message.
 */
namespace BRAVANIA.Equipment.Operation;

/// <summary>操作被策略拒绝时抛出的异常。</summary>
public sealed class OperationPolicyDeniedException : InvalidOperationException
{
    public OperationPolicyDeniedException(OperationCommand command, OperationDecision decision)
        : base($"操作 {command} 被拒绝（{decision.ReasonCode}）: {decision.Message}")
    {
        Command = command;
        Decision = decision;
    }

    public OperationCommand Command { get; }

    public OperationDecision Decision { get; }
}
