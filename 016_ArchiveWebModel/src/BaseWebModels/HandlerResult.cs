/*
 * Wraps a handler's outcome as either data or an error code with its description. Success leaves
 * both error fields null, and Failure leaves Data null. The non-generic static class repeats both
 * factories so callers can write HandlerResult.Success(x) and let the compiler infer TData.
 */
namespace Archive.Web.Model.BaseWebModels;

public class HandlerResult<TData>
{
    public TData? Data { get; set; }
    public string? ErrorCode { get; set; }
    public string? ErrorDescription { get; set; }
    
    public static HandlerResult<TData> Success(TData? data)
    {
        return new HandlerResult<TData>
        {
            Data = data,
            ErrorCode = null,
            ErrorDescription = null
        };
    }
    
    /// <summary>
    /// Whatever TData the enclosing type has, the result is always HandlerResult&lt;object&gt; with
    /// Data set to null.
    /// </summary>
    public static HandlerResult<object> Failure(string errorCode, string errorDescription)
    {
        return new HandlerResult<object>
        {
            Data = null,
            ErrorCode = errorCode,
            ErrorDescription = errorDescription
        };
    }
}

public static class HandlerResult
{
    public static HandlerResult<TData> Success<TData>(TData? data)
    {
        return new HandlerResult<TData>
        {
            Data = data,
            ErrorCode = null,
            ErrorDescription = null
        };
    }
    
    public static HandlerResult<object> Failure(string errorCode, string errorDescription)
    {
        return new HandlerResult<object>
        {
            Data = null,
            ErrorCode = errorCode,
            ErrorDescription = errorDescription
        };
    }
}
