namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 审计结果分类：成功 / 拒绝 / 取消 / 失败。
/// </summary>
public enum AuditResult
{
    /// <summary>
    /// The numbers are explicit so that stored values keep their meaning if members are reordered.
    /// </summary>
    Success = 0,
    Denied = 1,
    Cancelled = 2,
    Failed = 3
}
