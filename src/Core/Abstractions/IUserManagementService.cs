/*
 * Declares the contract for listing user accounts and for creating, editing, enabling or
 * disabling, deleting and resetting passwords of accounts, each change identified by username and
 * reported as a UserOperationResult.
 */
using BRAVANIA.Core.Security;

namespace BRAVANIA.Core.Abstractions;

public interface IUserManagementService
{
	/// <summary>
	/// Synchronous, unlike every change below.
	/// </summary>
	IReadOnlyList<UserSummary> GetUsers();

	/// <summary>
	/// The password is passed apart from the edit model.
	/// </summary>
	Task<UserOperationResult> CreateUserAsync(string username, string password, UserEditModel model, CancellationToken ct = default);

	Task<UserOperationResult> UpdateUserAsync(string username, UserEditModel model, CancellationToken ct = default);

	Task<UserOperationResult> SetUserEnabledAsync(string username, bool enabled, CancellationToken ct = default);

	Task<UserOperationResult> DeleteUserAsync(string username, CancellationToken ct = default);

	/// <summary>
	/// Takes no current password, only the new one.
	/// </summary>
	Task<UserOperationResult> AdminResetPasswordAsync(string username, string newPassword, CancellationToken ct = default);
}
