/*
 * Stores and reads arbitrary objects in an IPreferences store by serializing them to JSON text
 * with Newtonsoft.Json. Each method works on a given key, and the overloads with sharedName target
 * a named shared store. Reads fall back to the supplied default only when no string is stored
 * under the key.
 */
using Newtonsoft.Json;
using Xamarin.Essentials.Interfaces;

namespace Alvevo.Arclight.Base.Core.ExtensionMethods
{
    public static class IPreferencesExtensionMethods
    {

        public static T GetObject<T>(this IPreferences preferences, string key, T defaultValue)
        {
            // A null default makes a missing key distinguishable from any stored string, so an
            // empty string is still deserialized rather than replaced by defaultValue.
            var jsonString = preferences.Get(key, (string)null);
            if (jsonString != null)
            {
                return JsonConvert.DeserializeObject<T>(jsonString);
            }
            return defaultValue;
        }

        public static T GetObject<T>(this IPreferences preferences, string key, T defaultValue, string sharedName)
        {
            var jsonString = preferences.Get(key, (string)null, sharedName);
            if (jsonString != null)
            {
                return JsonConvert.DeserializeObject<T>(jsonString);
            }
            return defaultValue;
        }

        public static void SetObject<T>(this IPreferences preferences, string key, T obj)
        {
            // The value is read back with DeserializeObject<T>, so writers and readers of one key
            // must agree on the shape of T.
            var jsonString = JsonConvert.SerializeObject(obj);
            preferences.Set(key, jsonString);
        }

        public static void SetObject<T>(this IPreferences preferences, string key, T obj, string sharedName)
        {
            var jsonString = JsonConvert.SerializeObject(obj);
            preferences.Set(key, jsonString, sharedName);
        }
    }
}
