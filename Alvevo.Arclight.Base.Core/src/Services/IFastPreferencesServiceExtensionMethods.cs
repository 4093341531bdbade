using System;

namespace Alvevo.Arclight.Base.Core.Services
{
    public static class IFastPreferencesServiceExtensionMethods
    {
        /// <summary>
        /// Typed read for callers that name the type, e.g. Get&lt;string&gt;(key, null): the plain
        /// types go to the matching overload, any other type is read as a JSON object.
        /// </summary>
        public static T Get<T>(this IFastPreferencesService preferences, string key, T defaultValue)
        {
            object value;
            switch (defaultValue)
            {
                case bool b: value = preferences.Get(key, b); break;
                case DateTime d: value = preferences.Get(key, d); break;
                case double d: value = preferences.Get(key, d); break;
                case float f: value = preferences.Get(key, f); break;
                case int i: value = preferences.Get(key, i); break;
                case long l: value = preferences.Get(key, l); break;
                default:
                    if (typeof(T) == typeof(string))
                    {
                        value = preferences.Get(key, (string)(object)defaultValue);
                        break;
                    }
                    return preferences.GetObject(key, defaultValue);
            }
            return (T)value;
        }
    }
}
