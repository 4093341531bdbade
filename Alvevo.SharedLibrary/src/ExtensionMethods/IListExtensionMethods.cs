/*
 * In-place list helpers that replace the first matching item, read an index without throwing, and
 * move one item to a new position while shifting the items between.
 */
using System.Collections.Generic;
using System.Linq;

namespace Alvevo.SharedLibrary.ExtensionMethods
{
    public static class IListExtensionMethods
    {
        public static void Replace<T>(this List<T> list, System.Predicate<T> oldItemSelector, T newItem)
        {
            // Only the first match is replaced; with no match the list stays unchanged.
            var itemIndex = list.FindIndex(oldItemSelector);
            if (itemIndex != -1)
            {
                list[itemIndex] = newItem;
            }
        }

        public static void Replace<T>(this IList<T> list, T oldItem, T newItem)
        {
            var itemIndex = list.IndexOf(oldItem);
            if (itemIndex != -1)
            {
                list[itemIndex] = newItem;
            }
        }

        public static T SafeGet<T>(this IList<T> elements, int index)
        {
            if (elements is null || index < 0 || index >= elements.Count)
            {
                // A null list or out-of-range index gives default(T): null for reference types and
                // zero for numbers.
                return default(T);
            }

            return elements[index];
        }

        public static void Move<T>(this IList<T> list, int oldIndex, int newIndex)
        {
            // Out-of-range indexes are ignored silently instead of throwing.
            if (oldIndex == newIndex || oldIndex < 0 || oldIndex >= list.Count || newIndex < 0 || newIndex >= list.Count)
                return;

            var i = 0;
            var tmp = list[oldIndex];

            // Moving index 1 to 3 in [A,B,C,D] shifts C and D left and gives [A,C,D,B]; moving 3
            // to 1 shifts B and C right and gives [A,D,B,C].
            if (oldIndex < newIndex)
            {
                for (i = oldIndex; i < newIndex; i++)
                {
                    list[i] = list[i + 1];
                }
            }
            else
            {
                for (i = oldIndex; i > newIndex; i--)
                {
                    list[i] = list[i - 1];
                }
            }
            list[newIndex] = tmp;
        }
    }
}
