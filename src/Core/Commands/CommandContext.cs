/*
 * Per-command state shared by the middleware in the pipeline.
 */
namespace BRAVANIA.Core.Commands;

/// <summary>
/// 命令执行上下文，管道中各中间件共享。
/// </summary>
public sealed class CommandContext
{
    public CommandContext(CommandMetadata metadata)
    {
        // Null metadata falls back to a new instance, so Metadata is never null; the start time is
        // stamped when the context is built.
        Metadata = metadata ?? new CommandMetadata();
        StartedAtUtc = DateTime.UtcNow;
    }

    public CommandMetadata Metadata { get; }

    public DateTime StartedAtUtc { get; }

    /// <summary>
    /// 可选扩展槽。
    /// </summary>
    public IDictionary<string, object> Items { get; } = new Dictionary<string, object>();
}
