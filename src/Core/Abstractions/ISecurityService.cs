/*
 * Contract for a login session and its authorization checks: the current user, login and logout,
 * permission and role tests, and password change or verification. Second approval, temporary
 * elevation and user management are default interface members that throw NotSupportedException. An
 * implementation therefore compiles with only the base members. Callers of the extended members
 * must expect that exception unless the implementation supplies its own bodies.
 */
using BRAVANIA.Core.Security;

namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 安全服务接口。<br/>
/// 分为基础契约（登录 / 登出 / 权限 / 改密 / 验密）与增强契约（复核 / 提权 / 用户管理）：<br/>
/// 增强方法隔离于扩展分区，默认实现抛出 <see cref="NotSupportedException"/>。
/// </summary>
public interface ISecurityService
{
    UserInfo CurrentUser { get; }
    bool IsLoggedIn { get; }

    Task<bool> LoginAsync(string username, string password, CancellationToken ct = default);
    Task LogoutAsync(CancellationToken ct = default);
    bool HasPermission(string permissionCode);
    bool HasRole(string roleName);
    Task<bool> ChangePasswordAsync(string oldPassword, string newPassword, CancellationToken ct = default);
    Task<bool> VerifyPasswordAsync(string password, CancellationToken ct = default);

    // 第二人复核扩展契约：Core 层基础服务可安全忽略；增强实现由 Plugin.Platform.Security 提供。
    Task<SecondApprovalResult> RequestSecondApprovalAsync(string permissionCode, CancellationToken ct = default)
        => throw new NotSupportedException("第二人复核需启用 Plugin.Platform.Security 高级特性");

    // 临时提权扩展契约。
    Task<bool> ElevateAsync(string targetRole, TimeSpan duration, CancellationToken ct = default)
        => throw new NotSupportedException("临时提权需启用 Plugin.Platform.Security 高级特性");

    // 用户管理扩展契约（增删改与权限快照）。
    IReadOnlyList<UserSummary> GetUsers()
        => throw new NotSupportedException("用户管理需启用 Plugin.Platform.Security 高级特性");
    /// <summary>
    /// Creation takes the password apart from the edit model; UpdateUserAsync changes the model
    /// without a password, and password resets go through AdminResetPasswordAsync.
    /// </summary>
    Task<UserOperationResult> CreateUserAsync(string username, string password, UserEditModel model, CancellationToken ct = default)
        => throw new NotSupportedException("用户管理需启用 Plugin.Platform.Security 高级特性");
    Task<UserOperationResult> UpdateUserAsync(string username, UserEditModel model, CancellationToken ct = default)
        => throw new NotSupportedException("用户管理需启用 Plugin.Platform.Security 高级特性");
    /// <summary>
    /// Enabling or disabling an account, like the other user-management calls, reports through
    /// UserOperationResult rather than a plain bool.
    /// </summary>
    Task<UserOperationResult> SetUserEnabledAsync(string username, bool enabled, CancellationToken ct = default)
        => throw new NotSupportedException("用户管理需启用 Plugin.Platform.Security 高级特性");
    Task<UserOperationResult> DeleteUserAsync(string username, CancellationToken ct = default)
        => throw new NotSupportedException("用户管理需启用 Plugin.Platform.Security 高级特性");
    Task<UserOperationResult> AdminResetPasswordAsync(string username, string newPassword, CancellationToken ct = default)
        => throw new NotSupportedException("用户管理需启用 Plugin.Platform.Security 高级特性");
}
