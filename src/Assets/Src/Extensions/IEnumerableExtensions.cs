/*
 * Provides two LINQ-style helpers over any sequence. MinBy walks the sequence once and keeps the
 * element whose projected key compares lowest. FindIndex walks the sequence until a predicate
 * matches, counting positions as it goes. Both reject null arguments before enumerating, and
 * neither buffers the sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Assets.Src.Extensions
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Passes a null comparer, which the full overload replaces with the default comparer for
        /// the key type.
        /// </summary>
        public static TSource MinBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector)
        {
            return MinBy(source, selector, null);
        }

        public static TSource MinBy<TSource, TKey>(
            this IEnumerable<TSource> source, Func<TSource, TKey> selector, IComparer<TKey> comparer)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }

            if (comparer == null)
            {
                comparer = Comparer<TKey>.Default;
            }

            using (IEnumerator<TSource> sourceIterator = source.GetEnumerator())
            {
                // An empty sequence has no minimum, so the method throws instead of returning
                // default.
                if (!sourceIterator.MoveNext())
                {
                    throw new InvalidOperationException("Sequence contains no elements");
                }

                TSource min = sourceIterator.Current;
                TKey minKey = selector(min);

                while (sourceIterator.MoveNext())
                {
                    TSource candidate = sourceIterator.Current;
                    TKey candidateProjected = selector(candidate);
                    // Strict less-than keeps the earliest element on ties, so keys 3, 1, 1 return
                    // the second element, not the third. The selector runs exactly once per
                    // element.
                    if (comparer.Compare(candidateProjected, minKey) < 0)
                    {
                        min = candidate;
                        minKey = candidateProjected;
                    }
                }
                return min;
            }
        }

        /// <summary>
        /// Finds the index of an element with a given predicate.
        /// </summary>
        /// <returns>index of a first occurance, -1 if not found</returns>
        public static int FindIndex<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            // Zero-based position of the item being tested; for items a, b, c and a predicate
            // matching b, the loop returns 1.
            int retVal = 0;
            foreach (var item in items)
            {
                if (predicate(item))
                {
                    return retVal;
                }

                retVal++;
            }

            return -1;
        }
    }
}
