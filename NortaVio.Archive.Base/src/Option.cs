/*
 * A value that may be absent. Option<T> compares equal to a T holding the same value, and equal to
 * null when it holds none.
 */
namespace NortaVio.Archive.Base;

public readonly struct Option<T> : IEquatable<Option<T>>
{
    private readonly T _value;

    internal Option(T value)
    {
        _value = value;
        HasValue = true;
    }

    public static Option<T> None => default;

    public bool HasValue { get; }

    [System.Text.Json.Serialization.JsonIgnore]
    public T Value => HasValue ? _value : throw new InvalidOperationException("Option has no value.");

    /// <summary>
    /// The mapped value, or the default of <typeparamref name="U"/> (null) when there is none.
    /// </summary>
    public U ToNullable<U>(Func<T, U> map) => HasValue ? map(_value) : default;

    public bool Equals(Option<T> other) =>
        HasValue == other.HasValue && (!HasValue || EqualityComparer<T>.Default.Equals(_value, other._value));

    public override bool Equals(object obj) => obj is Option<T> other && Equals(other);

    public override int GetHashCode() => HasValue ? HashCode.Combine(true, _value) : 0;

    public static bool operator ==(Option<T> left, T right) =>
        left.HasValue && EqualityComparer<T>.Default.Equals(left._value, right);

    public static bool operator !=(Option<T> left, T right) => !(left == right);

    /// <summary>
    /// Compares with another option; <c>option == null</c> is true when the option holds no value.
    /// </summary>
    public static bool operator ==(Option<T> left, Option<T>? right) =>
        right.HasValue ? left.Equals(right.Value) : !left.HasValue;

    public static bool operator !=(Option<T> left, Option<T>? right) => !(left == right);

    public override string ToString() => HasValue ? $"Some({_value})" : "None";
}

public static class Option
{
    public static Option<T> Some<T>(T value) => new(value);

    public static Option<T> None<T>() => default;

    public static Option<T> FromNullable<T>(T? value) where T : struct =>
        value.HasValue ? new Option<T>(value.Value) : default;

    public static Option<T> FromNullable<T>(T value) where T : class =>
        value is null ? default : new Option<T>(value);

    public static Option<U> FromNullable<T, U>(T value, Func<T, U> map) =>
        value is null ? default : new Option<U>(map(value));

    public static T? ToNullable<T>(Option<T> option) where T : struct =>
        option.HasValue ? option.Value : null;

    public static U ToNullable<T, U>(Option<T> option, Func<T, U> map) => option.ToNullable(map);
}
