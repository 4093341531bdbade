/*
 * Replaces an item in an observable collection, and makes a deep copy of one through a JSON round
 * trip.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Alvevo.SharedLibrary.ExtensionMethods
{
    public static class ObservableCollectionExtensionMethods
    {
        public static void Replace<T>(this ObservableCollection<T> collection, Func<T, bool> oldItemSelector, T newItem)
        {
            // With no match, FirstOrDefault gives default(T), and its index is -1 unless the
            // collection holds that default value.
            var itemIndex = collection.IndexOf(collection.FirstOrDefault(oldItemSelector));
            if (itemIndex != -1)
            {
                collection[itemIndex] = newItem;
            }
        }

        /// <summary>
        /// A null source yields a new empty collection, and only what Json.NET serializes survives
        /// the copy.
        /// </summary>
        public static ObservableCollection<T> Clone<T>(this ObservableCollection<T> source)
        {
            if (source == null)
            {
                source = new ObservableCollection<T>();
            }

            return JsonConvert.DeserializeObject<ObservableCollection<T>>(JsonConvert.SerializeObject(source));
        }
    }
}
