namespace BRAVANIA.Core.Commands;

/// <summary>
/// 命令元数据；全部可选。
/// </summary>
public sealed class CommandMetadata
{
    /// <summary>关联 ID，默认自动生成。</summary>
    public Guid CorrelationId { get; set; } = Guid.NewGuid();

    /// <summary>入口标识，如 "Api"、"Ui"、"Scheduler"。</summary>
    public string? Source { get; set; }

    /// <summary>操作人 ID。</summary>
    public string? UserId { get; set; }

    /// <summary>自由标签，中间件可读取。</summary>
    public IReadOnlyDictionary<string, string>? Tags { get; set; }
}
