namespace SolvoMex.Core.DataTypes;

/// <summary>
/// NoAction comes first, so a plain new TResult() does not count as okay.
/// </summary>
public enum TResultStatus
{
    NoAction,
    Success,
    Exception,
}

public class TResult
{
    public TResultStatus Status { get; set; }
    public string Message { get; set; } = string.Empty;
    public bool IsOkay => Status == TResultStatus.Success;

    public static TResult Success(string message) => new() { Status = TResultStatus.Success, Message = message };
    public static TResult Exception(string message) => new() { Status = TResultStatus.Exception, Message = message };
}

public class TResult<T> : TResult
{
    public T Result { get; set; } = default!;
}
