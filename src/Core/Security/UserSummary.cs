namespace BRAVANIA.Core.Security;

/// <summary>
/// 用户摘要。
/// </summary>
public sealed class UserSummary
{
    public string Name { get; set; } = string.Empty;
}
