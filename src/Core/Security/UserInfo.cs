namespace BRAVANIA.Core.Security;

/// <summary>
/// 用户信息。
/// </summary>
public sealed class UserInfo
{
    public string Name { get; set; } = string.Empty;
}
