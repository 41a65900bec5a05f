/*
 * Result types that the PLC channel returns instead of throwing: a success flag with a message,
 * plus a generic variant that also carries the read value. IsSuccess defaults to false, so both
 * constructors produce failed results unless IsSuccess is set.
 */
namespace BRAVANIA.Communication.Plc;

public class OperateResult
{
    public OperateResult()
    {
    }

    public OperateResult(string message)
    {
        Message = message;
    }

    public bool IsSuccess { get; init; }
    public string Message { get; init; } = string.Empty;

    public static OperateResult CreateSuccessResult()
    {
        return new OperateResult { IsSuccess = true };
    }

    public static OperateResult<T> CreateSuccessResult<T>(T content)
    {
        return new OperateResult<T> { IsSuccess = true, Content = content };
    }

    /// <summary>
    /// Turns an untyped failure into a typed one, keeping only its message.
    /// </summary>
    public static OperateResult<T> CreateFailedResult<T>(OperateResult result)
    {
        return new OperateResult<T> { IsSuccess = false, Message = result.Message };
    }
}

public sealed class OperateResult<T> : OperateResult
{
    public OperateResult()
    {
    }

    public OperateResult(string message) : base(message)
    {
    }

    public T? Content { get; init; }
}
