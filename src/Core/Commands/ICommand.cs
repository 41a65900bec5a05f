namespace BRAVANIA.Core.Commands;

/// <summary>
/// 无返回值命令标记接口。
/// </summary>
public interface ICommand
{
}

/// <summary>
/// 带返回值命令标记接口。
/// </summary>
public interface ICommand<TResult>
{
}
