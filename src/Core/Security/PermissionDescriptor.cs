/*
 * Permission description holding only a name, empty by default.
 */
namespace BRAVANIA.Core.Security;

/// <summary>
/// 权限描述。
/// </summary>
public sealed class PermissionDescriptor
{
    public string Name { get; set; } = string.Empty;
}
