/*
 * Moves a stored value from one key to another in place.
 */
using System.Collections.Generic;

namespace Extensions
{
    public static class DictionaryExtensions
    {
        public static bool ReplaceKey<TKey, TVal>(this IDictionary<TKey, TVal> dict, TKey fromKey, TKey toKey)
        {
            // An absent fromKey returns false and leaves the dictionary unchanged.
            if (!dict.ContainsKey(fromKey)) return false;
            var val = dict[fromKey];
            dict.Remove(fromKey);
            // The indexer overwrites any value already stored at toKey.
            dict[toKey] = val;
            return true;
        }
    }
}
