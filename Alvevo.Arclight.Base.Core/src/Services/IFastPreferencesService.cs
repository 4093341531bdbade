/*
 * Typed key-value preferences: each supported type (bool, DateTime, double, float, int, long,
 * string) has a Get that takes a caller-supplied default and a Set, in a two-argument form and a
 * form with sharedName. GetObject and SetObject carry any other type. Clear, ContainsKey and
 * Remove come in the same two forms. IFastPreferencesServiceExtensionMethods.Get<T> routes onto
 * these overloads by the runtime type of the default it is given.
 */
using System;

namespace Alvevo.Arclight.Base.Core.Services
{
    /// <summary>
    /// Device preferences with an in-memory cache in front of them, so repeated reads are fast.
    /// A sharedName picks a separate preferences file.
    /// </summary>
    public interface IFastPreferencesService
    {
        void Clear();
        void Clear(string sharedName);
        bool ContainsKey(string key);
        bool ContainsKey(string key, string sharedName);
        bool Get(string key, bool defaultValue);
        DateTime Get(string key, DateTime defaultValue);
        double Get(string key, double defaultValue);
        float Get(string key, float defaultValue);
        int Get(string key, int defaultValue);
        long Get(string key, long defaultValue);
        /// <summary>
        /// Get&lt;string&gt;(key, null) through the extension reaches this overload: a null default
        /// matches none of its type patterns, and the typeof(T) == typeof(string) test then picks
        /// it.
        /// </summary>
        string Get(string key, string defaultValue);
        bool Get(string key, bool defaultValue, string sharedName);
        DateTime Get(string key, DateTime defaultValue, string sharedName);
        double Get(string key, double defaultValue, string sharedName);
        float Get(string key, float defaultValue, string sharedName);
        int Get(string key, int defaultValue, string sharedName);
        long Get(string key, long defaultValue, string sharedName);
        string Get(string key, string defaultValue, string sharedName);
        /// <summary>
        /// This is the extension's fallback for other types, and also for a null default of a
        /// nullable value type: Get&lt;int?&gt;(key, null) matches no pattern and is not string, so
        /// it is read here as an object.
        /// </summary>
        T GetObject<T>(string key, T defaultValue);
        T GetObject<T>(string key, T defaultValue, string sharedName);
        void Remove(string key);
        void Remove(string key, string sharedName);
        void Set(string key, bool value);
        void Set(string key, DateTime value);
        void Set(string key, double value);
        void Set(string key, float value);
        void Set(string key, int value);
        void Set(string key, long value);
        void Set(string key, string value);
        void Set(string key, bool value, string sharedName);
        void Set(string key, DateTime value, string sharedName);
        void Set(string key, double value, string sharedName);
        void Set(string key, float value, string sharedName);
        void Set(string key, int value, string sharedName);
        void Set(string key, long value, string sharedName);
        void Set(string key, string value, string sharedName);
        void SetObject<T>(string key, T obj);
        void SetObject<T>(string key, T obj, string sharedName);
    }
}
