/*
 * Thrown when a value of an enumeration-like type is not one the code knows how to handle.
 */
namespace NortaVio.Archive.Base;

public class UnknownTypeException<T> : Exception
{
    public UnknownTypeException(T value)
        : base($"Unknown {typeof(T).Name} value: {value}.")
    {
        Value = value;
    }

    public T Value { get; }
}
