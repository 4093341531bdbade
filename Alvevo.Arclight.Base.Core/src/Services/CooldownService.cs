using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.Services
{
    /// <summary>
    /// Allows each supplier-scoped task to run at most once per cooldown window, tracking the last
    /// start time in preferences.
    /// </summary>
    public class CooldownService : ICooldownService
    {
        #region KEYS

        /// <summary>
        /// Every last-run time lives in this one shared preference store, which is what lets
        /// ClearCooldownTimerRecords wipe all of them at once.
        /// </summary>
        private const string CooldownSharedNameKey = "cooldownV4";

        #endregion

        private readonly IFastPreferencesService _preferences;

        public CooldownService(IFastPreferencesService preferences)
        {
            _preferences = preferences;
        }

        /// <summary>
        /// Run this function only every X minutes
        /// </summary>
        /// <param name="supplier">Current <see cref="Supplier"/> instance.</param>
        /// <param name="key">The key to use to cooldown a certain function, use nameof() if you could. The key will be a combination of supplier's subdomain + key.</param>
        /// <param name="action">Function to call if the cooldown should respect the 'token pool' and allow the function to execute.</param>
        /// <param name="cooldownMinutes">How ofter should the function execute per supplier?</param>
        /// <param name="isForced">Should the function execute despite the cooldownMinutes given</param>
        public void Run(Supplier supplier, string key, Action action, int cooldownMinutes = 30, bool isForced = false)
        {
            if (supplier == null) return;

            var supplierSpecificKey = GetSupplierSpecificKey(supplier, key);

            var originalTime = GetLastRunTime(supplierSpecificKey);

            if (!isForced && !ShouldRun(originalTime, cooldownMinutes)) return;

            // The run time is recorded before the action starts, so a second call made while the
            // first is still running sees the cooldown as active and is skipped.
            SetLastRunTime(supplierSpecificKey, DateTime.Now);

            try
            {
                action();
            }
            catch (Exception ex)
            {
                // On failure the previous time is restored, so a failed run does not use up the
                // cooldown window and the next call may retry straight away.
                SetLastRunTime(supplierSpecificKey, originalTime);
                throw;
            }

        }


        /// <summary>
        /// Run this function only every X minutes
        /// </summary>
        /// <param name="supplier">Current <see cref="Supplier"/> instance.</param>
        /// <param name="key">The key to use to cooldown a certain function, use nameof() if you could. The key will be a combination of supplier's subdomain + key.</param>
        /// <param name="function">Awaitable function to call if the cooldown should respect the 'token pool' and allow the function to execute.</param>
        /// <param name="cooldownMinutes">How ofter should the function execute per supplier?</param>
        /// <param name="isForced">Should the function execute despite the cooldownMinutes given</param>
        public async Task Run(Supplier supplier, string key, Func<Task> function, int cooldownMinutes = 30, bool isForced = false)
        {
            if (supplier == null) return;

            var supplierSpecificKey = GetSupplierSpecificKey(supplier, key);

            var originalTime = GetLastRunTime(supplierSpecificKey);

            if (!isForced && !ShouldRun(originalTime, cooldownMinutes)) return;

            SetLastRunTime(supplierSpecificKey, DateTime.Now);

            try
            {
                await function();
            }
            catch (Exception ex)
            {
                SetLastRunTime(supplierSpecificKey, originalTime);
                throw;
            }
        }

        /// <summary>
        /// When the cooldown blocks the main function, missFunction runs in its place, if one is
        /// given; its errors are passed on and leave the stored time untouched.
        /// </summary>
        public async Task Run(Supplier supplier, string key, Func<Task> function, Func<Task> missFunction, int cooldownMinutes = 30,
            bool isForced = false)
        {
            if (supplier == null) return;

            var supplierSpecificKey = GetSupplierSpecificKey(supplier, key);

            var originalTime = GetLastRunTime(supplierSpecificKey);

            if (!isForced && !ShouldRun(originalTime, cooldownMinutes))
            {
                if (missFunction != null)
                {
                    try
                    {
                        await missFunction();
                    }
                    catch (Exception ex)
                    {

                        throw;
                    }

                    return;
                }

                return;
            }

            // Only the main function marks the run time; calls that take the miss path never move
            // the window.
            SetLastRunTime(supplierSpecificKey, DateTime.Now);

            try
            {
                await function();
            }
            catch (Exception ex)
            {
                SetLastRunTime(supplierSpecificKey, originalTime);
                throw;
            }
        }

        /// <summary>
        /// Run this function only every X minutes
        /// </summary>
        /// <param name="supplier">Current <see cref="Supplier"/> instance.</param>
        /// <param name="key">The key to use to cooldown a certain function, use nameof() if you could. The key will be a combination of supplier's subdomain + key.</param>
        /// <param name="function">Function to call if the cooldown should respect the 'token pool' and allow the function to execute.</param>
        /// <param name="cooldownMinutes">How ofter should the function execute per supplier?</param>
        /// <param name="isForced">Should the function execute despite the cooldownMinutes given</param>
        public async Task<T> Run<T>(Supplier supplier, string key, Func<Task<T>> function, int cooldownMinutes = 30, bool isForced = false)
        {
            // Returns default both for a null supplier and when the cooldown skips the call, so a
            // caller cannot tell a skip apart from a real default result.
            if (supplier == null) return default;

            var supplierSpecificKey = GetSupplierSpecificKey(supplier, key);

            var originalTime = GetLastRunTime(supplierSpecificKey);

            if (!isForced && !ShouldRun(originalTime, cooldownMinutes)) return default;

            SetLastRunTime(supplierSpecificKey, DateTime.Now);

            try
            {
                return await function();
            }
            catch (Exception ex)
            {
                SetLastRunTime(supplierSpecificKey, originalTime);
                throw;
            }
        }

        public void ClearCooldownTimerRecords()
        {
            _preferences.Clear(CooldownSharedNameKey);
        }

        private static string GetSupplierSpecificKey(Supplier supplier, string key)
        {
            // For example, subdomain "shop" and key "Sync" give "shop.Sync", so the same key under
            // different suppliers is tracked separately.
            return $"{supplier.Subdomain}.{key}";
        }

        public DateTime GetLastSupplierSpecificRunTime(Supplier supplier, string key)
        {
            var supplierSpecificKey = GetSupplierSpecificKey(supplier, key);
            return GetLastRunTime(supplierSpecificKey);
        }

        private DateTime GetLastRunTime(string key)
        {
            // A key never written reads as DateTime.MinValue, so the first call for any key always
            // passes the cooldown check.
            return _preferences.Get(key, DateTime.MinValue, CooldownSharedNameKey);
        }

        private void SetLastRunTime(string key, DateTime time)
        {
            _preferences.Set(key, time, CooldownSharedNameKey);
        }

        private static bool ShouldRun(DateTime lastRunTime, int cooldownMinutes)
        {
            // This is a strict comparison: with a 30-minute cooldown, a run exactly 30 minutes
            // after the last is still skipped. A cooldown of zero or less lets every call run
            // unless the last start is in the future.
            return (DateTime.Now - lastRunTime).TotalMinutes > cooldownMinutes;
        }

    }
}
