/*
 * Declares a runner that executes an action or async function under a key scoped to a Supplier,
 * subject to a cooldown in minutes that isForced can override. The last run time for a supplier
 * and key can be read back, and all timer records can be cleared.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using System;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface ICooldownService
    {
        /// <summary>
        /// Both values are in minutes; 720 minutes is twelve hours.
        /// </summary>
        public const int DefaultCooldownMinutes = 30;
        public const int HalfDayCooldownInMinutes = 720;

        void Run(Supplier supplier, string key, Action action, int cooldownMinutes = DefaultCooldownMinutes, bool isForced = false);

        Task Run(Supplier supplier, string key, Func<Task> function, int cooldownMinutes = DefaultCooldownMinutes, bool isForced = false);
        /// <summary>
        /// This overload takes a second function, missFunction, in addition to function.
        /// </summary>
        Task Run(Supplier supplier, string key, Func<Task> function, Func<Task> missFunction, int cooldownMinutes = DefaultCooldownMinutes, bool isForced = false);

        Task<T> Run<T>(Supplier supplier, string key, Func<Task<T>> function, int cooldownMinutes = DefaultCooldownMinutes, bool isForced = false);

        DateTime GetLastSupplierSpecificRunTime(Supplier supplier, string key);

        void ClearCooldownTimerRecords();
    }
}
