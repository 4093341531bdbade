/*
 * Extension helpers that iterate, convert, de-duplicate, order, copy and search sequences, mostly
 * by looping directly or by handing off to LINQ. Null input is handled case by case.
 * ToObservableCollection, CloneCollection and IndexOfIgnoreCase, and AddRange for a null target,
 * return without throwing. The others throw when they enumerate a null source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;

namespace Alvevo.SharedLibrary
{
    public static class IEnumerableExtensionMethods
    {
        /// <summary>
        /// Equivalent to python's enumerate, but instead of returning a tuple, returns enumerator and element (after a lamda expression) 
        /// similar to the conventional foreach.
        /// The 2nd argument action contains an additional Int32 enumerator argument.
        /// </summary> 
        public static void ForEach<T>(this IEnumerable<T> elements, Action<T> action)
        {
            foreach (var element in elements)
            {
                action(element);
            }
        }
        /// <summary>
        /// The index starts at 0 and goes up by one per element, so ["a","b"] calls action("a",0)
        /// and then action("b",1).
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> elements, Action<T, int> action)
        {
            var x = 0;
            foreach (var element in elements)
            {
                action(element, x++);
            }
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            // A null source gives null, not an empty collection.
            return source == null ? null : new ObservableCollection<T>(source);
        }

        /// <summary>
        /// A null target is ignored, but a null collection throws when enumerated. Items are added
        /// one at a time, so observers get one change event per item.
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> source, IEnumerable<T> collection)
        {
            if (source == null)
            {
                return;
            }
            foreach (var item in collection)
            {
                source.Add(item);
            }
        }

        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            // Runs lazily, only when the result is enumerated. The first element seen for each key
            // wins, using the default equality comparer: keys 1, 2, 1 keep the first and second
            // elements.
            var seenKeys = new HashSet<TKey>();
            foreach (var element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }

        public static IEnumerable<T> Concat<T>(this IEnumerable<T> elements, T element)
        {
            // The one-element array makes this bind to Enumerable.Concat, so the element is
            // appended lazily, even when it is null.
            return elements.Concat(new[] { element });
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> elements)
        {
            // Count() enumerates the whole sequence unless it is a collection, so a lazy query
            // runs in full here.
            return elements == null || elements.Count() == 0;
        }

        /// <summary>
        /// false gives OrderByDescending. Both branches are lazy and stable.
        /// </summary>
        public static IEnumerable<T> OrderBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> selector, bool isAscending)
        {
            if (isAscending)
            {
                return source.OrderBy(selector);
            }
            else
            {
                return source.OrderByDescending(selector);
            }
        }

        public static IEnumerable<T> CloneCollection<T>(this IEnumerable<T> source)
        {
            if (source == null)
            {
                source = new List<T>();
            }

            // Makes a deep copy by round-tripping through JSON, so only what Newtonsoft serializes
            // survives. Derived elements come back as T. A null source becomes an empty list.
            return JsonConvert.DeserializeObject<List<T>>(JsonConvert.SerializeObject(source));
        }

        public static int IndexOfIgnoreCase(this IEnumerable<string> collection, string searched)
        {
            var list = collection?.ToList();

            if (list == null)
            {
                list = new List<string>();
            }

            for (var i = 0; i < list.Count; i++)
            {
                // A null collection returns -1, and a null entry throws once it is reached.
                // ["a","B"] searched for "b" returns 1.
                if(list[i].Equals(searched, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
