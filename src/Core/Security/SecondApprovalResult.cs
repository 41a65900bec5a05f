/*
 * Second-approval result holding only a name, empty by default.
 */
namespace BRAVANIA.Core.Security;

/// <summary>
/// 二次审批结果。
/// </summary>
public sealed class SecondApprovalResult
{
    public string Name { get; set; } = string.Empty;
}
