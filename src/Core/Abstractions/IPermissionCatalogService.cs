/*
 * Read-only contract listing the permission descriptors and their catalog categories.
 */
using BRAVANIA.Core.Security;

namespace BRAVANIA.Core.Abstractions;

public interface IPermissionCatalogService
{
    IReadOnlyList<PermissionCatalogCategory> GetCategories();
    IReadOnlyList<PermissionDescriptor> GetPermissions();
}
