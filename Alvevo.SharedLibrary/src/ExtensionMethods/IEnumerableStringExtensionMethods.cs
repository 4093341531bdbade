/*
 * Joins strings with a separator, returns an empty string for a null sequence, and can first drop
 * null, empty and whitespace-only entries.
 */
using System.Collections.Generic;
using System.Linq;

namespace Alvevo.SharedLibrary.ExtensionMethods
{
    public static class IEnumerableStringExtensionMethods
    {
        public static string SafeJoin(this IEnumerable<string> strings, string separator, bool shouldExcludeEmptyStrings = false)
        {
            if (strings == null)
            {
                return string.Empty;
            }

            if (shouldExcludeEmptyStrings)
            {
                strings = strings.Where(s => !string.IsNullOrWhiteSpace(s));
            }

            // Without filtering, a null entry adds empty text between separators.
            return string.Join(separator, strings);
        }
    }
}
