/*
 * Writes objects and sequences as Newtonsoft JSON to the console, or to a debug.txt file in a
 * folder supplied through Xamarin.Forms DependencyService.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Xamarin.Forms;
using Alvevo.SharedLibrary.Services;

namespace Alvevo.SharedLibrary.Utils
{
    public static class DebugList
    {
        public static void DebugLogListTruncated(object obj)
        {
            Console.WriteLine(JsonConvert.SerializeObject(obj));
        }

        public static void DebugLogList<T>(this IEnumerable<T> list)
        {
            // Prints the sequence object's own ToString, such as its type name for a List<T>,
            // before printing the items one per line.
            Console.WriteLine(string.Format("Debugging class {0}", list));
            foreach (var item in list)
            {
                Console.WriteLine(JsonConvert.SerializeObject(item));
            }
        }

        public static void LogFile<T>(this IEnumerable<T> list, bool hasStoragePermission)
        {
            try
            {
                if (hasStoragePermission)
                {
                    // Any failure is swallowed, including a missing IDownloadPath service or a
                    // write error. Each call overwrites the previous file.
                    var downloadPath = DependencyService.Get<IDownloadPath>().Get();
                    File.WriteAllText(downloadPath + "/debug.txt", JsonConvert.SerializeObject(list));
                }
            }
            catch (Exception)
            {
            }
        }

        public static string LogJsonString<T>(this T item)
        {
            try
            {
                // A serialization error, such as a reference loop, gives null. A null item gives
                // the text "null".
                var listItemString = JsonConvert.SerializeObject(item);
                Console.WriteLine(listItemString);

                return listItemString;
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
