/*
 * User operation result holding only a name, empty by default.
 */
namespace BRAVANIA.Core.Security;

/// <summary>
/// 用户操作结果。
/// </summary>
public sealed class UserOperationResult
{
    public string Name { get; set; } = string.Empty;
}
