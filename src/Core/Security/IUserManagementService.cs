/*
 * Contract for listing users and changing accounts; GetUsers returns summaries synchronously,
 * while every change is asynchronous and reports back through UserOperationResult rather than a
 * plain bool.
 */
namespace BRAVANIA.Core.Security;

/// <summary>
/// 用户管理服务契约。
/// 实现由 Infrastructure.Security 提供。
/// </summary>
public interface IUserManagementService
{
    IReadOnlyList<UserSummary> GetUsers();

    Task<UserOperationResult> CreateUserAsync(
        string username,
        string password,
        UserEditModel model,
        CancellationToken ct = default);

    Task<UserOperationResult> UpdateUserAsync(string username, UserEditModel model, CancellationToken ct = default);

    Task<UserOperationResult> SetUserEnabledAsync(string username, bool enabled, CancellationToken ct = default);

    Task<UserOperationResult> DeleteUserAsync(string username, CancellationToken ct = default);

    /// <summary>
    /// Sets a new password without taking the current one.
    /// </summary>
    Task<UserOperationResult> AdminResetPasswordAsync(
        string username,
        string newPassword,
        CancellationToken ct = default);
}
