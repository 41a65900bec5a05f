/*
 * Holds just a Name, initialised to an empty string when constructed.
 */
namespace BRAVANIA.Core.Security;

/// <summary>
/// 用户编辑模型。
/// </summary>
public sealed class UserEditModel
{
    public string Name { get; set; } = string.Empty;
}
