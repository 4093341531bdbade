/*
 * Extension methods on the analytics service that build named events with property dictionaries
 * for category views, customer and address details, and task outcomes. All three task events
 * follow one pattern: the task label is translated to American English where possible, the
 * properties come from GetTaskInformation, and the event name is a fixed prefix plus the
 * translated label. Customer events read address fields from either the user's billing address or
 * the last extra shipping address.
 */
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.SharedLibrary.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross;

namespace Alvevo.Arclight.Base.Core.Utils
{
    public static class AnalyticsServiceUtil
    {
        public static void TrackViewCategory(this IAnalyticsService analytics, int categoryId, string categoryName)
        {
            // A null name sends the bare "View products" event and drops the ID. For example, (5,
            // "Shoes") gives "View category" with both properties, while (5, null) gives only
            // "View products".
            if (categoryName == null)
            {
                analytics.TrackEvent("View products");
            }
            else
            {
                analytics.TrackEvent("View category", new Dictionary<string, object>
                {
                    { "Category ID", categoryId },
                    { "Category name", categoryName }
                });
            }
        }

        private static WpBranch GetBranch(int branchId)
        {
            var branchRepository = Mvx.IoCProvider.Resolve<IBranchRepository>();
            var sessionService = Mvx.IoCProvider.Resolve<ISessionService>();
            return branchRepository.GetBranch(sessionService.Supplier, branchId);
        }

        public static void TrackUserDetails(this IAnalyticsService analytics, WpUser user)
        {
            // BillingAddress must not be null because its members are read directly. String.Join
            // treats a null element as empty, so "1 Main St" with a null second line gives "1 Main
            // St " with a trailing space.
            analytics.TrackEvent("Company details provided", new Dictionary<string, object>
            {
                {"Address", String.Join(" ", new[]{user.BillingAddress.StreetAddressLine1,
                    user.BillingAddress.StreetAddressLine2})},
                {"Company", user.BillingAddress.Company},
                {"Country", user.BillingAddress.Country},
                {"Email", user.Email},
                {"Phone", user.BillingAddress.Phone},
                {"Name", user.GetFullName() },
                {"State", user.BillingAddress.State}
            });
        }

        public static void TrackNewCustomerShippingAddress(this IAnalyticsService analytics, WpUser user)
        {
            // LastOrDefault takes the final entry, which is the address this event reports. A null
            // or empty list falls back to a new WpAddress, so the event is still sent.
            var address = user.OtherShippingAddresses?.LastOrDefault() ?? new WpAddress();
            analytics.TrackEvent("Added new customer shipping address", new Dictionary<string, object>
            {
                {"Address", address.ToAddressOnlyString()},
                {"Company", address.Company},
                {"Country", address.Country},
                {"Email", user.Email},
                {"Phone", address.Phone},
                {"Name", user.GetFullName() },
                {"State", address.State}
            });
        }

        public static void TrackNewCustomer(this IAnalyticsService analytics, WpUser user)
        {
            // Sends the same properties as TrackUserDetails under a different event name and needs
            // the same non-null BillingAddress.
            analytics.TrackEvent("Customer added", new Dictionary<string, object>
            {
                {"Address", String.Join(" ", new[]{user.BillingAddress.StreetAddressLine1,
                    user.BillingAddress.StreetAddressLine2})},
                {"Company", user.BillingAddress.Company},
                {"Country", user.BillingAddress.Country},
                {"Email", user.Email},
                {"Phone", user.BillingAddress.Phone},
                {"Name", user.GetFullName() },
                {"State", user.BillingAddress.State}
            });
        }

        public static void TrackFailedTask(this IAnalyticsService analytics, ITask task, string errorMessage)
        {
            var translatedLabel = AppResourceUtil.TranslateToAmericanEnglishIfPossible(task.TaskLabel);
            var taskInformation = analytics.GetTaskInformation(task);
            // The error is added after the shared task properties are built, so only failure
            // events carry it.
            taskInformation.Add("Error", errorMessage);
            analytics.TrackEvent("Task Failed: " + translatedLabel, taskInformation);
        }

        public static void TrackPendingTask(this IAnalyticsService analytics, ITask task)
        {
            var translatedLabel = AppResourceUtil.TranslateToAmericanEnglishIfPossible(task.TaskLabel);
            var taskInformation = analytics.GetTaskInformation(task);
            analytics.TrackEvent("Task Pending: " + translatedLabel, taskInformation);
        }

        public static void TrackPerformedTask(this IAnalyticsService analytics, ITask task)
        {
            var translatedLabel = AppResourceUtil.TranslateToAmericanEnglishIfPossible(task.TaskLabel);
            var taskInformation = analytics.GetTaskInformation(task);
            // Performed tasks get the plain "Task: " prefix; for example, the translated label
            // "Delivery" gives the event "Task: Delivery".
            analytics.TrackEvent("Task: " + translatedLabel, taskInformation);
        }
    }
}
