/*
 * Contract for reading, saving and editing the permission matrix. Permissions are granted or
 * revoked per role; per user they can be granted, revoked, explicitly denied, or have a denial
 * lifted. HasPermission checks a user passed in by the caller.
 */
using BRAVANIA.Core.Security;

namespace BRAVANIA.Core.Abstractions;

public interface IPermissionAssignmentService
{
    PermissionMatrix GetMatrix();
    void SaveMatrix(PermissionMatrix matrix);
    bool HasPermission(UserInfo user, string permissionCode);
    void GrantRolePermission(string roleName, string permissionCode);
    void RevokeRolePermission(string roleName, string permissionCode);
    void GrantUserPermission(string username, string permissionCode);
    void RevokeUserPermission(string username, string permissionCode);
    void DenyUserPermission(string username, string permissionCode);
    void RevokeUserDeniedPermission(string username, string permissionCode);
}
