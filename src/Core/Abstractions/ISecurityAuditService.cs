namespace BRAVANIA.Core.Abstractions;

/// <summary>核心层只依赖这个接口；不知道审计是写文件还是写数据库。</summary>
public interface ISecurityAuditService
{
    /// <summary>
    /// 同步直接写。审计事件频率很低，不做批量缓冲。
    /// </summary>
    void Log(SecurityAuditEntry entry);

    /// <summary>查询审计记录（按时间倒序，最多 maxCount 条）。</summary>
    Task<IReadOnlyList<SecurityAuditEntry>> QueryAsync(
        DateTime? from = null,
        DateTime? to = null,
        string? username = null,
        string? action = null,
        int maxCount = 500,
        CancellationToken ct = default);
}
