/*
 * Keeps an in-process store of objects keyed by string, with lookup, removal, clearing, typed
 * reads that fall back to a default, and a read-through helper that fills a missing key from a
 * supplied loader. Every member works on the one dictionary owned by each instance.
 */
using System;
using System.Collections.Generic;


namespace Alvevo.Arclight.Base.Core.Services
{
    public class MemoryCacheService : IMemoryCacheService
    {
        /// <summary>
        /// Shared key names for callers to pass as the key argument.
        /// </summary>
        public const string ProductVisibilitiesKey = "product_visibilities";
        public const string CategoryVisibilitiesKey = "category_visibilities";
        public const string PriceBookKey = "price_book";
        public const string ProductTradeAgreementsKey = "product_trade_agreements";
        public const string ProductTradeAgreementsV2Key = "product_trade_agreements_v2";
        public const string ProductPurchasedLimitsKey = "product_purchased-limits";
        public const string Categories = "categories";

        public const string Representatives = "representatives";
        public const string AllCustomers = "all_customers";

        public const string Consumers = "consumers";
        public const string Drivers = "drivers";

        private Dictionary<string, object> Memory { get; } = new Dictionary<string, object>();

        public void Clear()
        {
            Memory.Clear();
        }

        public bool ContainsKey(string key)
        {
            if (Memory.ContainsKey(key))
            {
                return true;
            }

            return false;
        }

        public void Remove(string key)
        {
            Memory.Remove(key);
        }

        /// <summary>
        /// Returns defaultValue when the key is absent or the read fails. For example, an int
        /// stored under a key and read as string throws InvalidCastException, which is logged and
        /// turns into defaultValue. A null key throws inside the try and also yields defaultValue.
        /// </summary>
        public T GetObject<T>(string key, T defaultValue)
        {
            try
            {
                if (Memory.ContainsKey(key))
                {
                    var obj = Memory[key];
                    return (T)Memory[key];
                }

                return defaultValue;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Exception in memory cache:{ex}");
                return defaultValue;
            }
        }

        public void SetObject<T>(string key, T obj)
        {
            Memory[key] = obj;
        }

        /// <summary>
        /// Calls func only when the key is absent, then stores its result even if it is null. Later
        /// calls then return that stored value without calling func again.
        /// </summary>
        public T UpdateMemoryFromDb<T>(string key, T defaultValue, Func<T> func)
        {
            if (ContainsKey(key))
            {
                return GetObject(key, defaultValue);
            }
            var obj = func.Invoke();
            SetObject(key, obj);
            return obj;
        }

    }
}
