/*
 * Builds random strings from a character set through one shared Random instance, turns snake_case
 * into title case, and offers small null-tolerant text helpers.
 */
using System;
using System.Linq;
using System.Net;
using HtmlAgilityPack;

namespace Alvevo.SharedLibrary
{
    public static class StringUtil
    {
        private static readonly Random Random = new Random();

        public static string GenerateRandomString(
            int length,
            string characters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz"
        )
        {
            // Picks one random index into the set for each of length positions. A length of 0
            // gives "", a negative length throws, and an empty set throws
            // IndexOutOfRangeException.
            return new string(
                Enumerable.Repeat(characters, length)
                          .Select(s => s[Random.Next(s.Length)])
                          .ToArray()
            );
        }

        public static string GenerateRandomUppercaseString(int length)
        {
            return GenerateRandomString(length, "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ");
        }

        public static string GenerateRandomLowercaseString(int length)
        {
            return GenerateRandomString(length, "0123456789abcdefghijklmnopqrstuvwxyz");
        }

        public static string CapitalizationFromSnakeCase(this string str)
        {
            // ToTitleCase uses the current culture and leaves all-uppercase words alone, so
            // "order_id" becomes "Order Id" but "ORDER_ID" becomes "ORDER ID".
            str = str.ReplaceAll("_", " ", StringComparison.OrdinalIgnoreCase);
            return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str);
        }

        public static string RemoveHtmlAndNewlineAndDecode(string htmlContent)
        {
            if (htmlContent == null)
            {
                return htmlContent;
            }

            htmlContent = WebUtility.HtmlDecode(htmlContent);
            // Unlike the extension with the same name, this removes "\n" without adding a space,
            // so "a\nb" becomes "ab".
            htmlContent = htmlContent?.Replace("\n", string.Empty);
            return htmlContent.RemoveHtml();
        }

        public static string Trim(string source)
        {
            source = (source ?? "").Trim();
            return source;
        }

        public static bool IsDocumentNumberContainsDup(string documentNumber)
        {
            // Matching is case-sensitive, and a null number throws.
            return documentNumber.Contains("-DUP-");
        }
    }
}
