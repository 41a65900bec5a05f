namespace BRAVANIA.Equipment.Operation;

/// <summary>操作策略判断结果。</summary>
public sealed record OperationDecision(bool Allowed, OperationDecisionReasonCode ReasonCode, string Message)
{
    /// <summary>允许执行。</summary>
    public static OperationDecision Allow(OperationDecisionReasonCode reasonCode, string message) => new(true, reasonCode, message);

    /// <summary>拒绝执行。</summary>
    public static OperationDecision Deny(OperationDecisionReasonCode reasonCode, string message) => new(false, reasonCode, message);
}
