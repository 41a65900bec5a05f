namespace BRAVANIA.Core.Commands;

/// <summary>
/// 命令类级审计抑制标记。
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
public sealed class NoAuditAttribute : Attribute { }

/// <summary>
/// 命令类级日志抑制标记。
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
public sealed class NoLogAttribute : Attribute { }
