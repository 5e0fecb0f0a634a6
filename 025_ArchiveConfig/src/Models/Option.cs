/*
 * Minimal optional value: HasValue separates an explicitly given value, even null, from an absent
 * one, and ToString prints fixed text when absent.
 */
namespace Archive.Config.Models;

internal class Option<T>
{
    private readonly T? _value;

    public bool HasValue { get; }

    public T? Value => _value;

    public Option(T value)
    {
        _value = value;
        HasValue = true;
    }

    public Option()
    {
        _value = default;
        HasValue = false;
    }

    public override string ToString()
    {
        return HasValue
            ? Value!.ToString()!
            : "значение отсутствует";
    }
}
