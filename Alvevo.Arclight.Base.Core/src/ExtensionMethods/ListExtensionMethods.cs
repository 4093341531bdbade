/*
 * Replaces the first element matching a predicate at its position, or appends the item when none
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.ExtensionMethods
{
    public static class ListExtensionMethods
    {
        public static void Upsert<T>(this IList<T> list, Func<T, bool> predicate, T item)
        {
            var existingItem = list.FirstOrDefault(predicate);
            if (!EqualityComparer<T>.Default.Equals(existingItem, default(T))) 
            {
                // Inserting before the old element and then removing it keeps the position:
                // replacing b in [a,b,c] gives [a,x,b,c], then [a,x,c].
                var index = list.IndexOf(existingItem);
                list.Insert(index, item);
                list.Remove(existingItem);
            }
            else
            {
                list.Add(item);
            }
        }
    }
}
