/*
 * Adds small helpers to sequences, dictionaries and lists: a foreach wrapper, insert-if-missing
 * and update-if-present lookups, remove-and-return, and taking from the front of a list.
 */
using System.Collections.Generic;
using System;

namespace MinTools {
    public static class Extensions {
		public static void Each<T>(this IEnumerable<T> enumerable, Action<T> handler) {
			foreach (var t in enumerable) {
				handler(t);
			}
		}

        public static TValue Retrieve<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) {
            // Missing keys get a new TValue from Activator.CreateInstance, which needs a public
            // parameterless constructor for reference types.
            return dictionary.Retrieve(key, Activator.CreateInstance<TValue>);
        }

        public static TValue Retrieve<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> defFunc) {
            TValue result;
            // defFunc runs only on a miss, and its result is stored before being returned.
            if (!dictionary.TryGetValue(key, out result)) {
                dictionary[key] = result = defFunc();
            }
            return result;
        }

        /// <summary>
        /// Returns whether the value was written; an existing key keeps its old value.
        /// </summary>
        public static bool AddNewEntry<TKey, TValue>(this IDictionary<TKey, TValue> dictionary,
                                                     TKey key, TValue value) {
            var condition = !dictionary.ContainsKey(key);
            if (condition) {
                dictionary[key] = value;
            }
            return condition;
        }

        public static bool UpdateEntry<TKey, TValue>(this IDictionary<TKey, TValue> dictionary,
                                                     TKey key, TValue value) {
            var condition = dictionary.ContainsKey(key);
            if (condition) {
                dictionary[key] = value;
            }
            return condition;
        }

        public static TValue Withdraw<TKey, TValue>(this IDictionary<TKey, TValue> dictionary,
                                                    TKey key) {
            // A missing key returns default(TValue), e.g. null or 0, and leaves the dictionary
            // unchanged.
            TValue result = default(TValue);
            if (dictionary.TryGetValue(key, out result)) {
                dictionary.Remove(key);
            }
            return result;
        }

        public static T Pop<T>(this IList<T> list) {
            // Takes from index 0, not the end; for a List<T>, an empty list throws
            // ArgumentOutOfRangeException.
            var result = list[0];
            list.RemoveAt(0);
            return result;
        }
    }
}
