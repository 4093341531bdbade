/*
 * Reads and writes typed values in a dictionary that holds every value as a string. Each getter
 * looks the key up, parses its text and falls back to a caller-supplied default when the
 * dictionary is null, the key is absent or parsing fails. Each setter formats its value and ends
 * in SetString, which drops the write when the dictionary is null. Getters and setters are meant
 * to pair: dates go through DateTimeUtil, date-times are written as UTC ISO text, scalar numbers
 * use the current culture and decimal lists use the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Alvevo.SharedLibrary.ExtensionMethods;

namespace Alvevo.SharedLibrary.Utils
{
    public static class DictionaryParserUtil
    {
        #region Get
        public static TValue GetObject<TKey, TValue>(IDictionary<TKey, TValue> source, TKey key, TValue defaultValue)
        {
            if (source == null)
            {
                source = new Dictionary<TKey, TValue>();
            }

            // For an empty or null source, defaultValue is returned before any key lookup, so a
            // null key does not throw then.
            if (source.Count <= 0)
            {
                return defaultValue;
            }

            // Unlike the string getters, nothing guards the key here, so with a non-empty
            // Dictionary a null key throws. A key mapped to null returns null rather than
            // defaultValue.
            if (!source.ContainsKey(key))
            {
                return defaultValue;
            }

            return source[key];
        }

        public static string GetString(this IDictionary<string, string> customFields, string key, string defaultValue = null)
        {
            // A key mapped to null returns null, not defaultValue.
            return (customFields != null && customFields.ContainsKey(key)) ? customFields[key] : defaultValue;
        }

        public static System.DateTime? GetDate(IDictionary<string, string> customFields, string key, System.DateTime? defaultValue = default)
        {
            var s = GetString(customFields, key);
            // Reads only dd/MM/yyyy, which matches what SetDate writes.
            var dateTime = DateTimeUtil.FromDateString(s);

            // The parsed result is checked, so text that FromDateString cannot read gives
            // defaultValue, not only a missing key.
            if (!dateTime.HasValue)
            {
                return defaultValue;
            }

            return dateTime;
        }

        public static System.DateTime? GetDateTime(IDictionary<string, string> customFields, string key, System.DateTime? defaultValue = default)
        {
            string s = GetString(customFields, key);
            // Uses a general culture-dependent parse. It reads the ISO value written by
            // SetDateTime as local time.
            return DateTimeUtil.Parse(s, defaultValue);
        }

        public static decimal GetDecimal(this IDictionary<string, string> customFields, string key, decimal defaultValue = default(decimal))
        {
            decimal d;
            // Parses with the current culture and the default number style, so "1.5" can read as
            // 15 under a culture whose group separator is a dot, while the decimal list getter
            // below always uses the invariant culture.
            if (customFields != null && customFields.ContainsKey(key) && decimal.TryParse(customFields[key], out d))
            {
                return d;
            }

            // Retries the same parse, so when the first try fails this always yields defaultValue.
            return GetNullableDecimal(customFields, key) ?? defaultValue;
        }

        public static decimal? GetNullableDecimal(IDictionary<string, string> customFields, string key, decimal? defaultValue = default(decimal?))
        {
            decimal d;
            if (customFields != null && customFields.ContainsKey(key) && decimal.TryParse(customFields[key], out d))
            {
                return d;
            }

            return defaultValue;
        }

        public static int? GetNullableInt(IDictionary<string, string> customFields, string key, int? defaultValue = default(int?))
        {
            int d;
            // A decimal text such as "2.0" or a value past the int range such as "3000000000"
            // fails TryParse, so the key yields defaultValue.
            if (customFields != null && customFields.ContainsKey(key) && int.TryParse(customFields[key], out d))
            {
                return d;
            }

            return defaultValue;
        }

        public static bool GetBool(IDictionary<string, string> customFields, string key, bool defaultValue = false)
        {
            bool d;
            // bool.TryParse accepts "True" or "false" in any case, so the text that SetBool writes
            // reads back. The "" it stores for null fails to parse and gives defaultValue.
            if (customFields != null && customFields.ContainsKey(key) && bool.TryParse(customFields[key], out d))
            {
                return d;
            }

            return defaultValue;
        }

        public static int GetInt(this IDictionary<string, string> customFields, string key, int defaultValue = default(int))
        {
            int d;
            if (customFields != null && customFields.ContainsKey(key) && int.TryParse(customFields[key], out d))
            {
                return d;
            }

            return defaultValue;
        }

        public static IList<string> GetStringListFromCommaSeparatedString(this IDictionary<string, string> customFields, string key, IList<string> defaultValue = null)
        {
            // Empty entries are dropped, as in SafeSplit.
            return (customFields != null && customFields.ContainsKey(key)) ? customFields[key].SafeSplit(",") : defaultValue;
        }

        public static IList<decimal> GetDecimalListFromCommaSeparatedString(IDictionary<string, string> customFields, string key, IList<decimal> defaultValue = null)
        {
            // Uses the invariant culture to match SetDecimalList, so "1.5,2" gives 1.5 and 2
            // whatever the device culture is.
            if (customFields != null && customFields.ContainsKey(key))
            {
                try
                {
                    // One bad element discards the whole list and gives defaultValue.
                    return customFields[key].SafeSplit(",").Select(v => decimal.Parse(v, CultureInfo.InvariantCulture)).ToList();
                }
                catch
                {
                    // do nothing
                }
            }

            return defaultValue;
        }

        public static IList<int> GetIntListFromCommaSeparatedString(IDictionary<string, string> customFields, string key, IList<int> defaultValue = null)
        {
            if (customFields != null && customFields.ContainsKey(key))
            {
                try
                {
                    // Uses int.Parse with the current culture, unlike the decimal list. A bad
                    // element throws, the catch hands it to PrintDebugInfo, whose body is empty,
                    // and the whole list falls back to defaultValue.
                    return customFields[key].SafeSplit(",").Select(v => int.Parse(v)).ToList();
                }
                catch (Exception x)
                {
                    DebugUtils.PrintDebugInfo(x);
                }
            }

            return defaultValue;
        }


        public static bool GetNumberStringAsBool(this IDictionary<string, string> customFields, string key)
        {
            // Only the exact string "1" is true, so "true" or " 1" give false.
            if (customFields != null && customFields.ContainsKey(key) && customFields[key].Equals("1"))
            {
                return true;
            }

            return false;
        }
        #endregion

        #region Set
        public static void SetString(this IDictionary<string, string> customFields, string key, string value, bool isCreatingCollectionIfNull = false)
        {
            // A dictionary created here is local and is never returned, so the caller's reference
            // stays null.
            if (isCreatingCollectionIfNull && customFields == null)
            {
                customFields = new Dictionary<string, string>();
            }

            if (customFields == null)
            {
                return;
            }

            // The indexer adds or overwrites, so writing a key again keeps only the last value. A
            // null value is stored under the key instead of removing it.
            customFields[key] = value;
        }

        public static void SetBool(IDictionary<string, string> customFields, string key, bool? value = default(bool?))
        {
            // A null value stores "", and true stores "True", which GetBool reads back.
            SetString(customFields, key, value.ToString());
        }

        public static void SetDate(IDictionary<string, string> customFields, string key, System.DateTime? value)
        {
            // Null is stored as null, keeping the key with no value.
            SetString(customFields, key, DateTimeUtil.ToDateString(value));
        }

        public static void SetDateTime(IDictionary<string, string> customFields, string key, System.DateTime? value)
        {
            // Stored in UTC.
            SetString(customFields, key, (value?.ToIso8601Format()));
        }

        public static void SetDecimal(this IDictionary<string, string> customFields, string key, decimal value)
        {
            // Widens to decimal? so that both decimal setters share one formatting path, and a
            // non-null value always writes text.
            SetNullableDecimal(customFields, key, value);
        }

        public static void SetNullableDecimal(IDictionary<string, string> customFields, string key, decimal? value)
        {
            // Stored with the current culture, matching the culture GetDecimal parses with.
            SetString(customFields, key, (value.HasValue ? value.GetValueOrDefault().ToString() : null));
        }

        /// <summary>
        /// int.ToString uses the current culture without group separators, so GetInt and
        /// GetNullableInt parse the text back to the same number.
        /// </summary>
        public static void SetInt(this IDictionary<string, string> customFields, string key, int value)
        {
            SetString(customFields, key, value.ToString());
        }

        public static void SetInt(this IDictionary<string, string> customFields, string key, int? value)
        {
            // A null value keeps the key with a null entry. GetNullableInt then fails to parse it
            // and returns its defaultValue.
            SetString(customFields, key, (value.HasValue ? value.GetValueOrDefault().ToString() : null));
        }

        public static void SetStringList(this IDictionary<string, string> customFields, string key, IEnumerable<string> value)
        {
            // A null list is passed through as null, so the key is kept with a null entry.
            SetString(customFields, key, value?.SafeJoin(","));
        }

        public static void SetDecimalList(IDictionary<string, string> customFields, string key, IEnumerable<decimal> value)
        {
            // Values are written with the invariant culture, so the comma separator stays unambiguous.
            SetString(customFields, key, value?.Select(v => v.ToString(CultureInfo.InvariantCulture)).SafeJoin(","));
        }
        #endregion
    }
}
