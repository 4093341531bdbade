/*
 * String helpers for splitting, stripping and decoding HTML, repeated replacement, extracting file
 * extensions and bracketed suffixes, chunking, comparison and lenient number parsing. HTML is
 * stripped through HtmlAgilityPack's InnerText, and the decode variants run WebUtility.HtmlDecode
 * through the private Decode helper first. Several helpers return null or empty input unchanged,
 * while SplitByWhitespace, GetFileExtension and RemoveExtraSpaces throw on null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Alvevo.SharedLibrary
{
    public static class StringExtensionMethods
    {
        public static IList<string> SafeSplit(this string value, string separator)
        {
            // The separator is matched as a whole string and empty pieces are dropped, so "a,,b"
            // split on "," gives ["a","b"]. The result is an array, so calling Add on the returned
            // list throws NotSupportedException.
            return value == null ? new List<string>() : (IList<string>)value.Split(separator, StringSplitOptions.RemoveEmptyEntries);
        }
        // Url: https://stackoverflow.com/a/2843754
        public static string[] SplitByWhitespace(this string input)
        {
            // Only spaces and tabs separate tokens, so newlines stay inside them.
            return input.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static string ConvertHtmlString(this string input)
        {
            if (!string.IsNullOrEmpty(input))
            {
                // Matches "<br/>" and "<br />" in any case, with at most one whitespace character
                // before the slash. A plain "<br>" is left in place.
                input = Regex.Replace(input, "<br\\s?\\/>", Environment.NewLine, RegexOptions.IgnoreCase);
            }

            return input;
        }

        // Url:https://stackoverflow.com/questions/3408138/how-to-strip-html-out-of-a-string-using-agility-pack
        public static string RemoveHtml(this string input)
        {
            if (!string.IsNullOrEmpty(input))
            {
                var document = new HtmlAgilityPack.HtmlDocument();
                document.LoadHtml(input);

                // Only node text is kept, and adjacent elements are joined without a space:
                // "<p>a</p><p>b</p>" gives "ab".
                input = document.DocumentNode.InnerText;
            }

            return input;
        }

        public static string ReplaceAll(this string text, string oldText, string newText, StringComparison comparer)
        {
            oldText = oldText ?? "";
            newText = newText ?? "";

            // Equality uses the caller's comparer, so with OrdinalIgnoreCase, replacing "A" by "a"
            // returns the text unchanged, including a null text.
            if (oldText.Equals(newText, comparer))
            {
                return text;
            }

            text = text ?? "";

            // Repeats until no match is left, so replacements cascade: "aaa" with "aa" replaced by
            // "a" ends as "a". When newText contains oldText, only one pass is made. An empty
            // oldText always matches, and Replace then throws.
            while (text.Contains(oldText, comparer))
            {
                text = text.Replace(oldText, newText, comparer);
                if (newText.Contains(oldText, comparer))
                {
                    break;
                }
            }

            return text;
        }

        public static string RemoveNewlines(this string input)
        {
            if (!string.IsNullOrEmpty(input))
            {
                // Only "\n" is replaced by a space, so "\r\n" leaves "\r ".
                input = input.Replace("\n", " ");
            }

            return input;
        }

        // "Uses HtmlAgilityPack and Decode internally.
        // Didn't want to do much changes in the existing implementation to avoid breaking changes"
        public static string RemoveHtmlAndDecode(this string input)
        {
            if (!string.IsNullOrEmpty(input))
            {
                // Entities are decoded before the markup is parsed, so an encoded &lt;b&gt; is
                // also removed as a tag.
                input = input.Decode();
                input = input.RemoveHtml();
            }

            return input;
        }

        private static string Decode(this string input)
        {
            return WebUtility.HtmlDecode(input);
        }

        public static string RemoveHtmlAndNewlineAndDecode(this string input)
        {
            if (!string.IsNullOrEmpty(input))
            {
                input = input.Decode();
                // Newlines become spaces before markup is removed, but a <br/> tag is dropped
                // without adding a space.
                input = input?.RemoveNewlines();
                input = input.RemoveHtml();
            }

            return input;
        }

        public static string GetFileExtension(this string input)
        {
            // The query is cut first and then the path, so "x/a/photo.v2.JPG?s=1" becomes
            // "photo.v2.JPG" and returns ".JPG", keeping the dot and the case. Dots in folder
            // names are ignored.
            input = input.Split('?')[0];
            input = input.Split('/').Last();

            if (!input.Contains('.'))
            {
                return string.Empty;
            }

            return input.Substring(input.LastIndexOf('.'));
        }

        /// <summary>
        /// Useful for getting the original file name without parenthesized counters (i)
        /// </summary>
        public static string GetContentsBeforeLastSetOfBrackets(this string s)
        {
            // https://stackoverflow.com/a/253055
            if (s == null)
            {
                // "report (2)" gives "report". Text without "(" is returned untrimmed.
                return null;
            }

            var index = s.LastIndexOf('(');
            return index == -1 ? s : (s.Substring(0, index)).Trim();
        }

        // Gets the file number from filename suffix e.g. (4), (82)
        public static string GetContentsInLastSetOfBrackets(this string s)
        {
            // https://stackoverflow.com/a/253055
            if (s == null)
            {
                // The last "(" and the last ")" are found separately, so "file (3).pdf" gives "3",
                // while "a(b" and "x)(" give null.
                return null;
            }

            var openingBracketsIndex = s.LastIndexOf('(');
            var closingBracketsIndex = s.LastIndexOf(')');

            if (openingBracketsIndex == -1 || closingBracketsIndex == -1 || openingBracketsIndex > closingBracketsIndex)
            {
                return null;
            }

            return (s.Substring(openingBracketsIndex + 1, closingBracketsIndex - openingBracketsIndex - 1));
        }

        public static IEnumerable<string> SplitToChunks(this string s, int maxChunkSize)
        {
            // https://codereview.stackexchange.com/a/97259
            if (s == null)
            {
                // A null string yields a single null element. An empty string yields nothing, and
                // "abcdefg" with size 3 yields "abc", "def", "g". maxChunkSize must be positive:
                // with 0, i never advances.
                yield return null;
                yield break;
            }

            for (var i = 0; i < s.Length; i += maxChunkSize)
            {
                yield return s.Substring(i, Math.Min(maxChunkSize, s.Length - i));
            }
        }

        public static bool EqualsIgnoreCase(this string firstString, string secondString)
        {
            // Two nulls count as equal, but null and "" do not.
            return string.Equals(firstString,
                                 secondString,
                                 StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsInEnumerable(this string value, IEnumerable<string> values)
        {
            // Uses the default case-sensitive equality, so a null value matches a null entry.
            return values != null && values.Contains(value);
        }

        public static string DefaultIfEmpty(this string value, string defaultValue)
        {
            // A whitespace-only value counts as empty, so "  " returns defaultValue.
            return !string.IsNullOrWhiteSpace(value) ? value : defaultValue;
        }

        /// <summary>
        /// \s+ also matches newlines, so "a\n\n b " becomes "a b". A null string throws
        /// ArgumentNullException.
        /// </summary>
        public static string RemoveExtraSpaces(this string s)
        {
            // https://stackoverflow.com/a/3075966
            return Regex.Replace(s, @"\s+", " ").Trim();
        }

        public static int ToInt(this string s)
        {
            int x;
            // A failed or overflowing parse leaves x at 0, so "abc", null and "99999999999" all
            // give 0.
            int.TryParse(s, out x);
            return x;
        }

        public static double ConvertToDouble(this object source, double defaultValue)
        {
            double _result;
            // The object is formatted with {0}, so null becomes "" and gives defaultValue. The
            // parse uses the current culture, so 3 becomes 3.0.
            _result = double.TryParse(string.Format("{0}", source), out _result) ? _result : defaultValue;

            return _result;
        }

        public static bool IsContainingUnicode(this string input)
        {
            if (string.IsNullOrEmpty((input ?? "").Trim()))
            {
                return false;
            }

            // ASCII counts one byte per character, while UTF-8 needs more for any non-ASCII one:
            // "café" gives 4 against 5.
            int asciiEncodedLength = System.Text.Encoding.ASCII.GetByteCount(input);
            int utfEncodedLength = System.Text.Encoding.UTF8.GetByteCount(input);

            return asciiEncodedLength != utfEncodedLength;
        }
    }
}
