/*
 * Success-or-error outcome used instead of exceptions: Result carries a flag and error text, and
 * Result<T> adds a value. Failures store default as Value, so check IsSuccess before reading it.
 * An implicit conversion lets a method return a plain T as success.
 */
namespace Archive.Config.Models;

public class Result
{
    public bool IsSuccess { get; }

    public bool IsFailure => !IsSuccess;

    public string Error { get; }

    protected Result(bool isSuccess, string error)
    {
        IsSuccess = isSuccess;
        Error = error;
    }

    public static Result Success() => new(true, string.Empty);

    public static Result<T> Success<T>(T value) => new(true, string.Empty, value);

    public static Result Failure(string error) => new(false, error);

    public static Result<T> Failure<T>(string error) => new(false, error, default!);

    public override string ToString() => IsSuccess ? "Успешно." : Error;
}

public class Result<T> : Result
{
    public T Value { get; }

    protected internal Result(bool isSuccess, string error, T value) : base(isSuccess, error)
    {
        Value = value;
    }

    /// <summary>
    /// Converting a failed result yields default(T) without signalling the error.
    /// </summary>
    public static implicit operator T(Result<T> result) => result.Value;

    public static implicit operator Result<T>(T value) => Success(value);

    public override string? ToString()
    {
        return IsSuccess
            ? Value?.ToString()
            : Error;
    }
}
