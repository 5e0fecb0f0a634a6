/*
 * Set checks over sequences.
 */
namespace Archive.Helpers;

public static class EnumerableExtensions
{
    /// <summary>
    /// True when every item is contained in <paramref name="set"/> (an empty sequence is inside any set).
    /// </summary>
    public static bool Inside<T>(this IEnumerable<T> items, IEnumerable<T> set) =>
        items.All(item => set.Contains(item));
}
