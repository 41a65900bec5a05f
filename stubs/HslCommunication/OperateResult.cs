// Stand-in for HslCommunication.OperateResult / OperateResult<T> (the HslCommunication library is not served).
namespace HslCommunication;

/// <summary>Outcome of a library call: success flag and, on failure, the reason.</summary>
public class OperateResult
{
    public OperateResult()
    {
    }

    public OperateResult(string message)
    {
        Message = message;
    }

    public bool IsSuccess { get; set; }
    public string Message { get; set; } = string.Empty;

    public static OperateResult CreateSuccessResult() => new() { IsSuccess = true };

    public static OperateResult<T> CreateSuccessResult<T>(T content) => new() { IsSuccess = true, Content = content };
}

/// <summary>Outcome of a read: the value read when successful.</summary>
public class OperateResult<T> : OperateResult
{
    public OperateResult()
    {
    }

    public OperateResult(string message) : base(message)
    {
    }

    public T Content { get; set; } = default!;
}
