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
    /// <summary>
    /// Extension helpers that turn domain objects into named analytics events with flat property
    /// dictionaries. Property keys are the names reported downstream, so renaming one splits that
    /// property's history.
    /// </summary>
    public static class AnalyticsServiceUtil
    {
        /// <summary>
        /// Logs both the catalogue product and the selected ID and SKU, which may differ. Throws if
        /// lineItem.Product is null.
        /// </summary>
        public static void TrackAddLineItem(this IAnalyticsService analytics, WpLineItem lineItem)
        {
            analytics.TrackEvent("Add line item", new Dictionary<string, object>
            {
                { "Price", lineItem.UnitPrice },
                { "Product ID", lineItem.Product.Id },
                { "Product name", lineItem.Product.Name },
                { "Product SKU", lineItem.Product.Sku },
                { "Quantity", lineItem.Quantity },
                { "Selected product ID", lineItem.ProductId },
                { "Selected product SKU", lineItem.Sku }
            });
        }

        public static void TrackEvent(this IAnalyticsService analytics, string name)
        {
            // Passes null rather than an empty dictionary, so the service must accept events
            // without properties.
            analytics.TrackEvent(name, null);
        }

        public static void TrackDeleteLineItem(this IAnalyticsService analytics, WpLineItem lineItem)
        {
            analytics.TrackEvent("Delete line item", new Dictionary<string, object>
            {
                { "Price", lineItem.UnitPrice },
                { "Product ID", lineItem.Product.Id },
                { "Product name", lineItem.Product.Name },
                { "Product SKU", lineItem.Product.Sku },
                { "Quantity", lineItem.Quantity },
                { "Selected product ID", lineItem.ProductId },
                { "Selected product SKU", lineItem.Sku }
            });
        }

        public static void TrackSearchProducts(this IAnalyticsService analytics, string pattern)
        {
            analytics.TrackEvent("Search products", new Dictionary<string, object>
            {
                { "Pattern", pattern }
            });
        }

        public static void TrackLocalDatabaseChanged(this IAnalyticsService analytics, string errorMessage)
        {
            analytics.TrackEvent("Local database changed", new Dictionary<string, object>
            {
                { "Error", errorMessage }
            });
        }

        public static void TrackSignIn(this IAnalyticsService analytics, string method)
        {
            analytics.TrackEvent("Sign in", new Dictionary<string, object>
            {
                { "Method", method }
            });
        }

        public static void TrackSignOut(this IAnalyticsService analytics, string reason = null)
        {
            // The "Reason" key is always sent, with a null value when no reason is given.
            analytics.TrackEvent("Sign out", new Dictionary<string, object>
            {
                { "Reason", reason }
            });
        }

        public static void TrackClearCache(this IAnalyticsService analytics)
        {
            analytics.TrackEvent("Clear cache");
        }

        /// <summary>
        /// Both items must be non-null and lineItem.Product must be set. Only price and quantity
        /// are taken from the previous item.
        /// </summary>
        public static void TrackUpdateLineItem(this IAnalyticsService analytics,
            WpLineItem lineItem,
            WpLineItem previousLineItem)
        {
            analytics.TrackEvent("Update line item", new Dictionary<string, object>
            {
                { "Previous price", previousLineItem.UnitPrice },
                { "Previous quantity", previousLineItem.Quantity },
                { "Price", lineItem.UnitPrice },
                { "Product ID", lineItem.Product.Id },
                { "Product name", lineItem.Product.Name },
                { "Product SKU", lineItem.Product.Sku },
                { "Quantity", lineItem.Quantity },
                { "Selected product ID", lineItem.ProductId },
                { "Selected product SKU", lineItem.Sku }
            });
        }

        public static void TrackViewCategory(this IAnalyticsService analytics, int categoryId, string categoryName)
        {
            // A null name means the unfiltered product list, so the event name changes and
            // categoryId is dropped.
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

        /// <summary>
        /// Resolves its dependencies from the MvvmCross container on every call, so it only works
        /// after IoC setup. The branch is looked up for the current session supplier and may be
        /// null, which callers handle with "?.".
        /// </summary>
        private static WpBranch GetBranch(int branchId)
        {
            var branchRepository = Mvx.IoCProvider.Resolve<IBranchRepository>();
            var sessionService = Mvx.IoCProvider.Resolve<ISessionService>();
            return branchRepository.GetBranch(sessionService.Supplier, branchId);
        }

        public static void TrackOrderPlaced(this IAnalyticsService analytics, WpOrder order)
        {
            analytics.TrackOrderDetails(order, "Order placed");
        }

        public static void TrackOrderRequest(this IAnalyticsService analytics, WpOrder order)
        {
            analytics.TrackOrderDetails(order, "Order request");
        }

        public static void TrackOrderUpdateRequest(this IAnalyticsService analytics, WpOrder order)
        {
            analytics.TrackOrderDetails(order, "Order update request");
        }

        /// <summary>
        /// Shared payload for every order event. The event name comes from the caller.
        /// </summary>
        private static void TrackOrderDetails(this IAnalyticsService analytics, WpOrder order, string eventName)
        {
            // Two repository lookups per event. An unknown branch ID only nulls the name and
            // location code, while the raw ID is still sent.
            var fromBranch = GetBranch(order.FromBranchId);
            var toBranch = GetBranch(order.ToBranchId);
            // Only the "pending" slug counts as pending payment.
            var isPendingPayment = order.StatusSlug == "pending";
            var paymentMethodFactory = Mvx.IoCProvider.Resolve<IPaymentMethodFactory>();
            // The result may be null, and the processing fee then falls back to 0.
            var paymentMethod = paymentMethodFactory.GetPaymentMethodFromSlug(order.PaymentMethodSlug, order.User);
            string remark = string.Empty;
            // CheckoutAddOns may be null, and "Remark" may be absent. Both cases give an empty
            // remark rather than null.
            if(order.CheckoutAddOns != null)
            {
                remark = order.CheckoutAddOns.ContainsKey("Remark") ? order.CheckoutAddOns["Remark"].Value : string.Empty;
            }
            // "Created at" uses a fixed pattern, for example 2024-03-05 14:07:09, with 24-hour
            // time and no time zone.
            analytics.TrackEvent(eventName, new Dictionary<string, object>
            {
                { "Created at", order.CreatedAt.ToString("yyyy-MM-dd HH:mm:ss") },
                { "From branch", fromBranch?.Name },
                { "From branch ID", order.FromBranchId },
                { "From location code", fromBranch?.LocationCode },
                { "Is pending payment", isPendingPayment },
                { "Number of line items", order.GetLineItemsCount() },
                { "Order ID", order.Id },
                { "Document No.", order.DocumentNumber },
                { "Payment method", order.PaymentMethodSlug },
                { "Processing fee", paymentMethod?.GetCharges(order.GetTotalAfterDiscount()) ?? 0},
                { "Reference", order.Reference },
                { "Remark", remark },
                { "Shipping fee", order.GetShippingLinesTotal() },
                { "Status", !string.IsNullOrEmpty(order.Status) ? order.Status : order.StatusSlug },
                { "Summary", order.GetSummary() },
                { "To branch", toBranch?.Name },
                { "To branch ID", order.ToBranchId },
                { "To location code", toBranch?.LocationCode },
                { "Total", order.GetTotalAfterDiscount() },
                { "Total quantity", order.GetTotalQuantity() },
                { "Total tax", order.GetTotalTax() }
            });
        }

        /// <summary>
        /// The event name is built from the title, so each title is a separate event, for example
        /// "View Invoice".
        /// </summary>
        public static void TrackDetails(this IAnalyticsService analytics, string title, string details, int? id)
        {
            analytics.TrackEvent("View " + title, new Dictionary<string, object>
            {
                { "Content", details },
                { "Tag", id }
            });
        }

        public static void TrackViewOrderConfirmation(this IAnalyticsService analytics, WpOrder order)
        {
            analytics.TrackOrderDetails(order, "View Order Confirmation");
        }

        public static void TrackPlacingOrderAgain(this IAnalyticsService analytics, WpOrder order)
        {
            analytics.TrackOrderDetails(order, "Placing Order Again");
        }

        public static void TrackUserDetails(this IAnalyticsService analytics, WpUser user)
        {
            // Requires a non-null BillingAddress. Null street lines join as empty, so one missing
            // line leaves a trailing or leading space.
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

        public static void TrackDownloadAll(this IAnalyticsService analytics)
        {
            analytics.TrackEvent("Download all");
        }

        public static void TrackNewCustomerShippingAddress(this IAnalyticsService analytics, WpUser user)
        {
            // Takes the most recently added shipping address. With none, an empty address gives
            // null fields instead of an exception.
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

        /// <summary>
        /// The event name is supplied by the caller so one payload can serve each stock count
        /// action.
        /// </summary>
        public static void TrackStockCount(this IAnalyticsService analytics, string eventName, WpStockCountEvent stockCountEvent)
        {
            var branch = GetBranch(stockCountEvent.BranchId);

            analytics.TrackEvent(eventName, new Dictionary<string, object>
            {
                { "Branch", branch?.Name },
                { "Branch ID", stockCountEvent.BranchId },
                { "Location code", branch?.LocationCode },
                { "Stock count event ID", stockCountEvent.Id }
            });
        }

        public static void TrackError(this IAnalyticsService analytics, string title, string message)
        {
            analytics.TrackEvent(title, new Dictionary<string, object>
            {
                { "Message", message }
            });
        }

        /// <summary>
        /// Adds "Error" to the shared task payload. Add throws if that key already exists, so
        /// GetTaskInformation must never set it.
        /// </summary>
        public static void TrackFailedTask(this IAnalyticsService analytics, ITask task, string errorMessage)
        {
            // Translates the label so that event names stay the same whatever the device language.
            var translatedLabel = AppResourceUtil.TranslateToAmericanEnglishIfPossible(task.TaskLabel);
            var taskInformation = analytics.GetTaskInformation(task);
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
            analytics.TrackEvent("Task: " + translatedLabel, taskInformation);
        }

        /// <summary>
        /// The label is translated again here so the "Task Name" property matches the event-name
        /// suffix.
        /// </summary>
        private static Dictionary<string, object> GetTaskInformation(this IAnalyticsService analytics, ITask task)
        {
            var translatedLabel = AppResourceUtil.TranslateToAmericanEnglishIfPossible(task.TaskLabel);
            var taskInformation = new Dictionary<string, object>
            {
                { "Task Name", translatedLabel },
                { "Completed time", task.CompletedAt?.ToLocalTime().Truncate(TimeSpan.TicksPerSecond) },
                { "Scheduled date", task.ScheduledDate },
                { "Visitee ID", task.VisiteeId },
                { "Visitor ID", task.VisitorId },
                { "Type", task.GetType().Name }
            };

            // Only check-in tasks carry coordinates. A missing location gives null latitude and
            // longitude, not missing keys.
            if (task is CheckInTask checkInTask)
            {
                taskInformation.Add("Latitude", checkInTask.Location?.Latitude);
                taskInformation.Add("Longitude", checkInTask.Location?.Longitude);
            }

            return taskInformation;
        }
    }
}
