/*
 * Middleware gets the untyped command, the shared context and the next delegate, and returns the
 * boxed result, which may be null.
 */
namespace BRAVANIA.Core.Commands;

/// <summary>
/// 中间件定义：执行命令前/后动作，拥有控制权。
/// </summary>
public interface ICommandMiddleware
{
    Task<object?> InvokeAsync(object command, CommandContext context, CommandDelegate next, CancellationToken cancellationToken);
}

public delegate Task<object?> CommandDelegate(object command, CommandContext context, CancellationToken cancellationToken);
