/*
 * Stores a value under a key, overwriting any value the dictionary already holds for that key.
 */
using System.Collections.Generic;

namespace Archive.Config.Extensions;

internal static class DictionaryExtensions
{
    internal static void AddOrReplace<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
    {
        if (!dictionary.TryAdd(key, value))
        {
            dictionary[key] = value;
        }
    }
}
