/*
 * Holds one key–value metadata entry of a container and supplies both strings to the ValueObject
 * base for comparison.
 */
using NortaVio.Archive.Base;

namespace Archive.BE.File;

/// <summary>
///     Описывает мета-данные контейнера в нашей системе.
/// </summary>
public class ContainerMetadata : ValueObject
{
    /// <summary>
    ///     Ключ (название параметра).
    /// </summary>
    public required string Key { get; set; }

    /// <summary>
    ///     Значение.
    /// </summary>
    public required string Value { get; set; }

    /// <summary>
    /// Yields Key first, then Value, as the equality components.
    /// </summary>
    protected override IEnumerable<object> GetEqualityComponents()
    {
        yield return Key;
        yield return Value;
    }
}
