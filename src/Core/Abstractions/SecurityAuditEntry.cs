/*
 * Security audit entry holding only a name, empty by default.
 */
namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 安全审计记录。
/// </summary>
public sealed class SecurityAuditEntry
{
    public string Name { get; set; } = string.Empty;
}
