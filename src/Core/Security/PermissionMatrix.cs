/*
 * A name-only model whose Name starts as an empty string.
 */
namespace BRAVANIA.Core.Security;

/// <summary>
/// 权限矩阵。
/// </summary>
public sealed class PermissionMatrix
{
    public string Name { get; set; } = string.Empty;
}
