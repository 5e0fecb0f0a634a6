/*
 * Either a success value (Ok) or an error (Err). Value holds the success value and Error the
 * error; the one that does not apply holds its default.
 */
namespace NortaVio.Archive.Base;

public readonly struct Result<T, E>
{
    private readonly T _value;
    private readonly E _error;

    internal Result(bool isOk, T value, E error)
    {
        IsOk = isOk;
        _value = value;
        _error = error;
    }

    public bool IsOk { get; }

    public bool IsErr => !IsOk;

    public T Value => _value;

    public E Error => _error;

    /// <summary>
    /// Lets the argument-less <see cref="Result.Ok()"/> stand for a successful result of any error type.
    /// </summary>
    public static implicit operator Result<T, E>(UnitOk _) => new(true, default, default);

    public override string ToString() => IsOk ? $"Ok({_value})" : $"Err({_error})";
}

/// <summary>
/// Success without a value, returned by <see cref="Result.Ok()"/>; converts to <c>Result&lt;Unit, E&gt;</c>.
/// </summary>
public readonly struct UnitOk;

public static class Result
{
    public static Result<T, E> Ok<T, E>(T value) => new(true, value, default);

    public static Result<T, E> Err<T, E>(E error) => new(false, default, error);

    public static UnitOk Ok() => default;
}
