/*
 * Keeps an in-memory copy of preference values in front of an IPreferences store, so repeated
 * reads can skip the store. Reads check a cache first: Memory for keys without a shared name, or
 * the per-name dictionary in SharedNameMemory for keys with one. On a miss they read the store and
 * cache the result only when the store really holds the key. Writes update the cache first and
 * then the store, and Remove and Clear act on both. All value types share one object dictionary
 * per scope, so a key must be read back with the same type it was last written or cached with.
 */
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Xamarin.Essentials.Interfaces;

namespace Alvevo.Arclight.Base.Core.Services
{
    /// <summary>
    /// A wrapper of its parameter type, Preferences, with Memory For Fast Operation
    /// </summary>
    public class FastPreferencesService : IFastPreferencesService
    {
        /// <summary>
        /// Keys without a shared name are cached in Memory, and keys with one are cached per shared
        /// name in SharedNameMemory. Each write goes to both the cache and the preferences store.
        /// </summary>
        private readonly IPreferences _preferences;

        public FastPreferencesService(IPreferences preferences)
        {
            _preferences = preferences;
        }

        /// <summary>
        /// The cache is never invalidated by outside writes, so a value written straight to
        /// preferences is not seen once a key is cached.
        /// </summary>
        private IDictionary<string, object> Memory { get; } = new Dictionary<string, object>();
        /// <summary>
        /// The outer key is the shared name and the inner dictionary maps keys to boxed values.
        /// Inner dictionaries are created lazily by UpdateSharedNameMemoryValue and emptied by
        /// Clear(sharedName), but never removed, so a cleared name keeps an empty dictionary.
        /// </summary>
        private IDictionary<string, IDictionary<string, object>> SharedNameMemory { get; } = new Dictionary<string, IDictionary<string, object>>();

        public void Clear()
        {
            // Only the unnamed cache is emptied here; dictionaries in SharedNameMemory keep their
            // entries, so shared-name reads can still be answered from them after this call.
            Memory.Clear();
            _preferences.Clear();
        }

        /// <summary>
        /// Only that shared name's cache and store are cleared; Memory and other shared names are
        /// left as they are.
        /// </summary>
        public void Clear(string sharedName)
        {
            // The check avoids a KeyNotFoundException for a name that was never cached; the store
            // is cleared for that name either way.
            if (SharedNameMemory.ContainsKey(sharedName))
            {
                SharedNameMemory[sharedName].Clear();
            }

            _preferences.Clear(sharedName);
        }

        public bool ContainsKey(string key)
        {
            // A cache hit answers true without asking the store. A null key throws
            // ArgumentNullException from the dictionary before the store is reached.
            if (Memory.ContainsKey(key))
            {
                return true;
            }

            // A miss here does not fill the cache, because no value is read.
            return _preferences.ContainsKey(key);
        }

        public bool ContainsKey(string key, string sharedName)
        {
            // Only a name that has a cached dictionary containing the key counts as a hit;
            // anything else falls through to the named store.
            if (IsSharedNameMemoryExists(key, sharedName))
            {
                return true;
            }

            return _preferences.ContainsKey(key, sharedName);
        }

        public bool Get(string key, bool defaultValue)
        {
            if (Memory.ContainsKey(key))
            {
                // Cached values are cast directly, so reading a key with a different type than it
                // was stored with throws InvalidCastException.
                return (bool)Memory[key];
            }

            // On a miss the store is asked with the caller's default. For example, with key "x"
            // absent, Get("x", true) returns true, CacheIfStored finds no stored key, and the next
            // call asks the store again.
            var value = _preferences.Get(key, defaultValue);
            CacheIfStored(key, value);
            return value;
        }


        public DateTime Get(string key, DateTime defaultValue)
        {
            if (Memory.ContainsKey(key))
            {
                return (DateTime)Memory[key];
            }

            var value = _preferences.Get(key, defaultValue);
            CacheIfStored(key, value);
            return value;
        }

        public double Get(string key, double defaultValue)
        {
            if (Memory.ContainsKey(key))
            {
                return (double)Memory[key];
            }

            var value = _preferences.Get(key, defaultValue);
            CacheIfStored(key, value);
            return value;
        }

        public float Get(string key, float defaultValue)
        {
            if (Memory.ContainsKey(key))
            {
                return (float)Memory[key];
            }

            var value = _preferences.Get(key, defaultValue);
            CacheIfStored(key, value);
            return value;
        }

        public int Get(string key, int defaultValue)
        {
            if (Memory.ContainsKey(key))
            {
                return (int)Memory[key];
            }

            var value = _preferences.Get(key, defaultValue);
            CacheIfStored(key, value);
            return value;
        }

        public long Get(string key, long defaultValue)
        {
            if (Memory.ContainsKey(key))
            {
                // Unboxing needs the exact type: a key written by Set(k, 5) holds a boxed int, so
                // reading it through this overload throws even though 5 fits in a long.
                return (long)Memory[key];
            }

            var value = _preferences.Get(key, defaultValue);
            CacheIfStored(key, value);
            return value;
        }

        public string Get(string key, string defaultValue)
        {
            if (Memory.ContainsKey(key))
            {
                return (string)Memory[key];
            }

            var value = _preferences.Get(key, defaultValue);
            CacheIfStored(key, value);
            return value;
        }

        public bool Get(string key, bool defaultValue, string sharedName)
        {
            if (IsSharedNameMemoryExists(key, sharedName))
            {
                // The same exact-type unboxing as in the unnamed overloads applies to values
                // cached under a shared name.
                return (bool)SharedNameMemory[sharedName][key];
            }

            // The shared name goes to the store so it reads from that named container, and the
            // result is cached under the same name.
            var value = _preferences.Get(key, defaultValue, sharedName);
            CacheIfStored(key, value, sharedName);
            return value;
        }


        public DateTime Get(string key, DateTime defaultValue, string sharedName)
        {
            if (IsSharedNameMemoryExists(key, sharedName))
            {
                // Unlike the other overloads, a cached value of the wrong type gives defaultValue
                // here instead of throwing.
                return SharedNameMemory[sharedName][key] is DateTime dateTime ? dateTime : defaultValue;
            }

            var value = _preferences.Get(key, defaultValue, sharedName);
            CacheIfStored(key, value, sharedName);
            return value;
        }

        public double Get(string key, double defaultValue, string sharedName)
        {
            if (IsSharedNameMemoryExists(key, sharedName))
            {
                return (double)SharedNameMemory[sharedName][key];
            }

            var value = _preferences.Get(key, defaultValue, sharedName);
            CacheIfStored(key, value, sharedName);
            return value;
        }

        public float Get(string key, float defaultValue, string sharedName)
        {
            if (IsSharedNameMemoryExists(key, sharedName))
            {
                return (float)SharedNameMemory[sharedName][key];
            }

            var value = _preferences.Get(key, defaultValue, sharedName);
            CacheIfStored(key, value, sharedName);
            return value;
        }

        public int Get(string key, int defaultValue, string sharedName)
        {
            if (IsSharedNameMemoryExists(key, sharedName))
            {
                return (int)SharedNameMemory[sharedName][key];
            }

            var value = _preferences.Get(key, defaultValue, sharedName);
            CacheIfStored(key, value, sharedName);
            return value;
        }

        public long Get(string key, long defaultValue, string sharedName)
        {
            if (IsSharedNameMemoryExists(key, sharedName))
            {
                return (long)SharedNameMemory[sharedName][key];
            }

            var value = _preferences.Get(key, defaultValue, sharedName);
            CacheIfStored(key, value, sharedName);
            return value;
        }

        public string Get(string key, string defaultValue, string sharedName)
        {
            if (IsSharedNameMemoryExists(key, sharedName))
            {
                return (string)SharedNameMemory[sharedName][key];
            }

            var value = _preferences.Get(key, defaultValue, sharedName);
            CacheIfStored(key, value, sharedName);
            return value;
        }

        /// <summary>
        /// The cached object is returned as the same instance, so changes made to it show in later
        /// reads without being saved to preferences.
        /// </summary>
        public T GetObject<T>(string key, T defaultValue)
        {
            if (Memory.ContainsKey(key))
            {
                // The cached object is cast without checking against defaultValue. A value of
                // another type throws InvalidCastException, and a cached null read as a value-type
                // T throws NullReferenceException.
                return (T)Memory[key];
            }

            // The result is cached only when the key exists in the default store, so a returned
            // defaultValue object is not kept.
            var value = _preferences.GetObject(key, defaultValue);
            CacheIfStored(key, value);
            return value;
        }

        public T GetObject<T>(string key, T defaultValue, string sharedName)
        {
            if (IsSharedNameMemoryExists(key, sharedName))
            {
                return (T)SharedNameMemory[sharedName][key];
            }

            var value = _preferences.GetObject(key, defaultValue, sharedName);
            CacheIfStored(key, value, sharedName);
            return value;
        }

        public void Remove(string key)
        {
            // Removing a key that is missing is harmless for the dictionary.
            Memory.Remove(key);
            // The store removal runs even when the key was never cached.
            _preferences.Remove(key);
        }

        public void Remove(string key, string sharedName)
        {
            // The cache entry is dropped only when it is present; the store removal below runs in
            // either case.
            if (IsSharedNameMemoryExists(key, sharedName))
            {
                SharedNameMemory[sharedName].Remove(key);
            }

            _preferences.Remove(key, sharedName);
        }

        /// <summary>
        /// The checks run left to right and stop at the first failure, so the indexer is only used
        /// once the name is known to be present.
        /// </summary>
        private bool IsSharedNameMemoryExists(string key, string sharedName)
        {
            // The null check guards against a shared-name entry that holds no dictionary.
            return SharedNameMemory.ContainsKey(sharedName) && SharedNameMemory[sharedName] != null && SharedNameMemory[sharedName].ContainsKey(key);
        }

        public void Set(string key, bool value)
        {
            // The cache is written before the store, so if the store call throws, the cache still
            // holds the new value and later reads return it.
            Memory[key] = value;
            _preferences.Set(key, value);
        }

        public void Set(string key, DateTime value)
        {
            Memory[key] = value;
            _preferences.Set(key, value);
        }

        public void Set(string key, double value)
        {
            Memory[key] = value;
            _preferences.Set(key, value);
        }

        public void Set(string key, float value)
        {
            Memory[key] = value;
            _preferences.Set(key, value);
        }

        public void Set(string key, int value)
        {
            Memory[key] = value;
            _preferences.Set(key, value);
        }

        public void Set(string key, long value)
        {
            Memory[key] = value;
            _preferences.Set(key, value);
        }

        public void Set(string key, string value)
        {
            Memory[key] = value;
            _preferences.Set(key, value);
        }

        /// <summary>
        /// Only a value held in the store is cached; a default value is not.
        /// </summary>
        private void CacheIfStored(string key, object value)
        {
            // The test is on the store, not on the value: a stored value equal to the default is
            // cached, while an absent key that only yields the default is not.
            if (_preferences.ContainsKey(key))
            {
                Memory[key] = value;
            }
        }

        private void CacheIfStored(string key, object value, string sharedName)
        {
            // Existence is checked in the named container, so a key stored without a shared name
            // does not count here.
            if (_preferences.ContainsKey(key, sharedName))
            {
                UpdateSharedNameMemoryValue(key, value, sharedName);
            }
        }

        /// <summary>
        /// Creates the per-name dictionary on first use; later calls overwrite the key in place.
        /// </summary>
        private void UpdateSharedNameMemoryValue(string key, object value, string sharedName)
        {
            // An existing dictionary is reused, so other keys already cached under the same name
            // are kept.
            if (SharedNameMemory.ContainsKey(sharedName))
            {
                SharedNameMemory[sharedName][key] = value;
            }
            else
            {
                // For example, a first Set("a", 1, "p") builds {"p": {"a": 1}}, and a later
                // Set("b", 2, "p") takes the branch above and adds "b" to that dictionary.
                SharedNameMemory[sharedName] = new Dictionary<string, object>
                {
                    [key] = value
                };
            }
        }

        public void Set(string key, bool value, string sharedName)
        {
            // As in the unnamed overloads, the cache is updated before the store, so a failing
            // store call still leaves the new value cached.
            UpdateSharedNameMemoryValue(key, value, sharedName);
            _preferences.Set(key, value, sharedName);
        }

        public void Set(string key, DateTime value, string sharedName)
        {
            UpdateSharedNameMemoryValue(key, value, sharedName);
            _preferences.Set(key, value, sharedName);
        }

        public void Set(string key, double value, string sharedName)
        {
            UpdateSharedNameMemoryValue(key, value, sharedName);
            _preferences.Set(key, value, sharedName);
        }

        public void Set(string key, float value, string sharedName)
        {
            UpdateSharedNameMemoryValue(key, value, sharedName);
            _preferences.Set(key, value, sharedName);
        }

        public void Set(string key, int value, string sharedName)
        {
            UpdateSharedNameMemoryValue(key, value, sharedName);
            _preferences.Set(key, value, sharedName);
        }

        public void Set(string key, long value, string sharedName)
        {
            UpdateSharedNameMemoryValue(key, value, sharedName);
            _preferences.Set(key, value, sharedName);
        }

        public void Set(string key, string value, string sharedName)
        {
            UpdateSharedNameMemoryValue(key, value, sharedName);
            _preferences.Set(key, value, sharedName);
        }

        /// <summary>
        /// The cache is written before the store; if saving to preferences throws, the new object
        /// stays in memory and is only logged.
        /// </summary>
        public void SetObject<T>(string key, T obj)
        {
            try
            {
                // The cache assignment sits inside the try, so a null key, which makes the
                // dictionary throw, is also caught and never reaches the store.
                Memory[key] = obj;
                _preferences.SetObject(key, obj);
            }
            catch (Exception e)
            {
                // The exception is passed to DebugUtils.PrintDebugInfo and swallowed, so the
                // caller sees no failure while the store may still hold an older value than the
                // cache.
                DebugUtils.PrintDebugInfo(e);
            }
        }

        /// <summary>
        /// Unlike the overload without a shared name, serialisation errors here are not caught.
        /// </summary>
        public void SetObject<T>(string key, T obj, string sharedName)
        {
            // The cache is updated before the store call, so a throw from the store leaves the new
            // object cached and then propagates to the caller.
            UpdateSharedNameMemoryValue(key, obj, sharedName);
            _preferences.SetObject(key, obj, sharedName);
        }
    }
}
