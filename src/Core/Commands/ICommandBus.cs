namespace BRAVANIA.Core.Commands;

/// <summary>
/// 命令总线。
/// </summary>
public interface ICommandBus
{
    /// <summary>
    /// 分发带返回值命令。
    /// </summary>
    Task<TResult> SendAsync<TResult>(ICommand<TResult> command, CommandMetadata? metadata = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// 分发无返回值命令。
    /// </summary>
    Task SendAsync(ICommand command, CommandMetadata? metadata = null, CancellationToken cancellationToken = default);
}
