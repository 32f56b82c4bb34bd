using System;
using System.Collections.Generic;
using System.Linq;

namespace POST.Extensions
{
    /// <summary>
    /// Helpers for reducers: the CloneThen... methods leave the given collection untouched and
    /// return a changed copy.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Like Select, but an item whose selector throws is skipped.
        /// </summary>
        public static IEnumerable<TResult> TrySelect<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> selector)
        {
            foreach (var item in source)
            {
                TResult result;
                try
                {
                    result = selector(item);
                }
                catch
                {
                    continue;
                }
                yield return result;
            }
        }

        /// <summary>
        /// Throws, as Dictionary.Add does, when the key is already there.
        /// </summary>
        public static IReadOnlyDictionary<TKey, TValue> CloneThenAdd<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            var clone = dictionary.ToDictionary(kv => kv.Key, kv => kv.Value);
            clone.Add(key, value);
            return clone;
        }

        public static IReadOnlyDictionary<TKey, TValue> CloneThenSet<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            var clone = dictionary.ToDictionary(kv => kv.Key, kv => kv.Value);
            clone[key] = value;
            return clone;
        }

        /// <summary>
        /// Adds newValue when the key is new; otherwise the held value is kept and handed to
        /// updateExisting.
        /// </summary>
        public static IReadOnlyDictionary<TKey, TValue> CloneThenAddOrUpdate<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key, TValue newValue, Action<TValue> updateExisting)
        {
            var clone = dictionary.ToDictionary(kv => kv.Key, kv => kv.Value);
            if (clone.TryGetValue(key, out var existing)) updateExisting(existing);
            else clone.Add(key, newValue);
            return clone;
        }

        public static IReadOnlyList<T> CloneThenAdd<T>(this IReadOnlyList<T> list, T item) =>
            new List<T>(list) { item };

        public static IReadOnlyList<T> CloneThenSet<T>(this IReadOnlyList<T> list, int index, T item) =>
            new List<T>(list) { [index] = item };

        /// <summary>
        /// Removes the first equal item, if any.
        /// </summary>
        public static IReadOnlyList<T> CloneThenRemove<T>(this IReadOnlyList<T> list, T item)
        {
            var clone = new List<T>(list);
            clone.Remove(item);
            return clone;
        }
    }
}
