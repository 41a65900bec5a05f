/*
 * Permission category holding only a name, empty by default.
 */
namespace BRAVANIA.Core.Security;

/// <summary>
/// 权限目录分类。
/// </summary>
public sealed class PermissionCatalogCategory
{
    public string Name { get; set; } = string.Empty;
}
