using System.Collections;
using System.Collections.Generic;

namespace Assets.Src.Extensions
{
    public static class IDictionaryExtensions
    {
        /// <summary>
        /// Add the given value to a dictionary.
        /// If there is no list for the given key, or it is null, a new empty list is stored for the key and populated with the given value.
        /// If the value for the given key is an existing list, the given value is appended to the list.
        /// </summary>
        public static void AddOrCreate<TKey, TValue>(this IDictionary<TKey, IList<TValue>> dictionary, TKey key, TValue value)
        {
            // A key stored with a null list is treated like a missing key and gets a new list.
            if (!dictionary.TryGetValue(key, out IList<TValue> entries) || entries == null)
            {
                entries = new List<TValue>();
                dictionary[key] = entries;
            }

            entries.Add(value);
        }
    }
}
