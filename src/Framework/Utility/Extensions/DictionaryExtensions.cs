using System;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.Utility.Extensions
{
    /// <summary>
    /// Look-up helpers on dictionaries.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Returns the value at the key, or the fallback when the key is missing.
        /// </summary>
        public static TValue AtOrFallback<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue fallback)
        {
            return dictionary.TryGetValue(key, out var value) ? value : fallback;
        }

        /// <summary>
        /// Returns the value at the key; when the key is missing, creates the value, adds it and returns it.
        /// </summary>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> create)
        {
            if (!dictionary.TryGetValue(key, out var value))
            {
                value = create();
                dictionary.Add(key, value);
            }

            return value;
        }
    }
}
