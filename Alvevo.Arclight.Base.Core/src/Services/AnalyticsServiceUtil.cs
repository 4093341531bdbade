/*
 * Builds analytics events and sends each one through IAnalyticsService.TrackEvent as an event name
 * plus a dictionary of properties keyed by string. The public extension methods cover cart line
 * items, stock counts, orders and payments, tasks, customers, sign-in and settings failures. Most
 * of them build their dictionary inline, while order, stock-count and task events share private
 * builder methods. Branch and payment-method details are resolved from the MvvmCross IoC container
 * when the event is tracked, so those registrations and a session supplier must exist first. Order
 * events have two overload sets: with a device ID they send the full order detail, and without one
 * they send a shorter set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Repositories;
using MvvmCross;
using Xamarin.Essentials;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.SharedLibrary.Utils;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.Core.Services
{
	/// <summary>
	/// Static holder for the extension methods, so callers write analytics.TrackX(...) on any
	/// IAnalyticsService instance. It keeps no state of its own apart from the event-name constants
	/// below.
	/// </summary>
	public static class AnalyticsServiceUtil
	{
		
		#region Constant Variables

		/// <summary>
		/// These event names are used by TrackUnableToLoadSettings, TrackUpdatedGpsLocation and
		/// TrackReportAbsent further down.
		/// </summary>
		const string UnableToLoadSettingEventName = "Unable to load settings";
		const string UpdateGpsLocationEventName = "Update GPS Location";
		const string ReportAbsentEventName = "Task: Report Absence";
		#endregion
		
		public static bool IsUsingIos => DeviceInfo.Platform == DevicePlatform.iOS;
		public static bool IsUsingAndroid => DeviceInfo.Platform == DevicePlatform.Android;
		/// <summary>
		/// Reads the major part of the OS version, so an Android device reporting 12.1 counts as 12
		/// and passes this check.
		/// </summary>
		public static bool IsAndroidVersionTwelveAndAbove => IsUsingAndroid && DeviceInfo.Version.Major >= 12;
		/// <summary>
		/// This overlaps the previous check. On Android 12 or 13 both properties are true, and on
		/// 11 only this one is true.
		/// </summary>
		public static bool IsAndroidVersionThirteenOrBelow => IsUsingAndroid && DeviceInfo.Version.Major <= 13;

		// ONLINE CART EVENTS
		public static void TrackAddLineItem(this IAnalyticsService analytics, WpLineItem lineItem)
		{
			// Every property is read through lineItem.Product, so both the line item and its
			// Product must be non-null. "Product ID/SKU" come from the base product, while
			// "Selected product ID/SKU" come from the line item itself.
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

		public static void TrackDebugCart(this IAnalyticsService analytics, Dictionary<string, object> message)
		{
			// This sends the caller's dictionary unchanged under the same "Debug" event name that
			// TrackDebugInfo uses. The two can only be told apart by their property keys.
			analytics.TrackEvent("Debug", message);
		}
		
		public static void TrackEvent(this IAnalyticsService analytics, string name)
		{
			// Convenience overload for events that have no properties: it forwards a null
			// dictionary instead of an empty one.
			analytics.TrackEvent(name, null);
		}
		
		public static void TrackDebugInfo(this IAnalyticsService analytics, string message)
		{
			var properties = new Dictionary<string, object>();
			properties.Clear();
			// The text is stored under the single key "Message", which separates these events from
			// the cart debug events that share the "Debug" name.
			properties["Message"] = message;
			analytics.TrackEvent("Debug", properties);
		}

		/// <summary>
		/// This method and the five trackers after it silently send nothing when the event is null.
		/// Each otherwise sends the shared stock-count property set under its own event name.
		/// </summary>
		public static void TrackStartStockCountEvent(this IAnalyticsService analytics, WpStockCountEvent stockCountEvent)
		{
			if (stockCountEvent == null)
			{
				return;
			}
			
			analytics.TrackEvent("Start Stock Count Event", GetStockCountInfo(stockCountEvent));
		}
		
		public static void TrackSubmitStockCountEvent(this IAnalyticsService analytics, WpStockCountEvent stockCountEvent, int numberOfStockCountItems)
		{
			if (stockCountEvent == null)
			{
				return;
			}
			
			var info = GetStockCountInfo(stockCountEvent);
			// "No. of Items" is not one of GetStockCountInfo's keys, so Add cannot collide here.
			// Any new key added to GetStockCountInfo with this name would make Add throw.
			info.Add("No. of Items", numberOfStockCountItems);
			
			analytics.TrackEvent("Submit Stock Count Event", info);
		}
		
		public static void TrackCancelOnGoingStockCountEvent(this IAnalyticsService analytics, WpStockCountEvent stockCountEvent)
		{
			if (stockCountEvent == null)
			{
				return;
			}
			
			analytics.TrackEvent("Cancel Stock Count Event", GetStockCountInfo(stockCountEvent));
		}
		
		public static void TrackEndStockCountEvent(this IAnalyticsService analytics, WpStockCountEvent stockCountEvent)
		{
			if (stockCountEvent == null)
			{
				return;
			}
			
			analytics.TrackEvent("End Stock Count Event", GetStockCountInfo(stockCountEvent));
		}
		
		public static void TrackPendingStockCountEvent(this IAnalyticsService analytics, WpStockCountEvent stockCountEvent)
		{
			if (stockCountEvent == null)
			{
				return;
			}
			
			analytics.TrackEvent("Insert Pending Stock Count Event", GetStockCountInfo(stockCountEvent));
		}
		
		public static void TrackOnlineStockCountEvent(this IAnalyticsService analytics, WpStockCountEvent stockCountEvent)
		{
			if (stockCountEvent == null)
			{
				return;
			}
			
			analytics.TrackEvent("Submitting Stock Count Online Event", GetStockCountInfo(stockCountEvent));
		}
		
		public static void TrackOfflineStockCountEvent(this IAnalyticsService analytics, WpStockCountEvent stockCountEvent)
		{
			if (stockCountEvent == null)
			{
				return;
			}
			
			// Passing true is the only difference from the online variant: it adds the event's
			// OfflineableId to the properties.
			analytics.TrackEvent("Submitting Stock Count Offline Event", GetStockCountInfo(stockCountEvent, true));
		}
		
		/// <summary>
		/// Prefers the Branch object already attached to the event and falls back to a repository
		/// lookup by BranchId. If neither yields a branch, every branch-derived field gets a
		/// neutral value instead of throwing.
		/// </summary>
		private static Dictionary<string, object> GetStockCountInfo(WpStockCountEvent stockCountEvent, bool isTrackingOfflineEvent = false)
		{
			var customerBranch = stockCountEvent.Branch ?? GetBranch(stockCountEvent.BranchId);
			// Example with no branch found: Customer ID becomes 0, branch name and location code
			// become empty strings, and Supervisor ID becomes 0.
			var customerBranchCompanyId = customerBranch == null ? (int?)0 : customerBranch.CustomerId;
			var customerBranchName = customerBranch == null ? string.Empty : customerBranch.Name;
			var customerLocationCode = customerBranch == null ? string.Empty : customerBranch.LocationCode;
			// The supervisor ID comes from the event, not from the branch, but it is still
			// reported as 0 whenever the branch could not be resolved.
			var customerBranchSupervisorId = customerBranch == null ? 0 : stockCountEvent.SupervisorId;

			var data = new Dictionary<string, object>
			{
				{ "Stock count event ID", stockCountEvent.Id },
				{ "Customer ID", customerBranchCompanyId },
				{ "Customer branch", customerBranchName },
				{ "Location Code", customerLocationCode },
				{ "Supervisor ID", customerBranchSupervisorId },
				{ "Status", stockCountEvent.Status }
			};

			if (isTrackingOfflineEvent)
			{
				// OfflineableId is only added for the offline tracker, so online and other
				// stock-count events never carry this key.
				data.Add("Offline Stock count event ID", stockCountEvent.OfflineableId);
			}

			return data;
		}

		/// <summary>
		/// The representative is reported as the visitor and the customer as the visitee. Both
		/// arguments must be non-null.
		/// </summary>
		public static void TrackViewStockCountPageEvent(this IAnalyticsService analytics, WpUser representative, WpUser customer)
		{
			analytics.TrackEvent("View Stock Count Page", new Dictionary<string, object>
			{
				{ "Visitee ID", customer.Id },
				{ "Visitor ID", representative.Id }
			});
		}

		public static void TrackStockCountTaskEvent(this IAnalyticsService analytics, WpUser representative, WpUser customer)
		{
			analytics.TrackEvent("Doing Stock Count Task", new Dictionary<string, object>
			{
				{ "Visitee ID", customer.Id },
				{ "Visitor ID", representative.Id }
			});
		}

		/// <summary>
		/// Sends the same property set as TrackAddLineItem under a different event name, so it has
		/// the same need for a non-null Product.
		/// </summary>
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

		/// <summary>
		/// When no reason is given, the "Reason" key is still sent, with a null value.
		/// </summary>
		public static void TrackSignOut(this IAnalyticsService analytics, string reason = null)
		{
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
		/// Combines the price and quantity from the previous line item with the full current
		/// line-item properties, so a before/after comparison sits in one event. Both items must be
		/// non-null.
		/// </summary>
		public static void TrackUpdateLineItem(this IAnalyticsService analytics, WpLineItem lineItem, WpLineItem previousLineItem)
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
			// Only null switches to the plain "View products" event, which drops categoryId. An
			// empty category name still produces "View category".
			if (categoryName == null)
			{
				analytics.TrackEvent("View products");
				return;
			}

			analytics.TrackEvent("View category", new Dictionary<string, object>
			{
				{ "Category ID", categoryId },
				{ "Category name", categoryName }
			});
		}

		/// <summary>
		/// Resolves the repository and session from the IoC container on every call, and scopes the
		/// lookup to the current session's supplier. Order events call this twice, once per branch.
		/// </summary>
		static WpBranch GetBranch(int branchId)
		{
			var branchRepository = Mvx.IoCProvider.Resolve<IBranchRepository>();
			var session = Mvx.IoCProvider.Resolve<ISessionService>();
			return branchRepository.GetBranch(session.Supplier, branchId);
		}

		/// <summary>
		/// These three overloads take a device ID and go through the four-argument
		/// TrackOrderDetails, which sends the full property set including line items.
		/// </summary>
		public static void TrackOrderPlaced(this IAnalyticsService analytics, WpOrder order, string deviceId)
		{
			TrackOrderDetails(analytics, order, "Order placed", deviceId);
		}

		public static void TrackOrderRequest(this IAnalyticsService analytics, WpOrder order, string deviceId)
		{
			TrackOrderDetails(analytics, order, "Order request", deviceId);
		}

		public static void TrackOrderUpdateRequest(this IAnalyticsService analytics, WpOrder order, string deviceId)
		{
			TrackOrderDetails(analytics, order, "Order update request", deviceId);
		}

		// CART EVENTS

		static void TrackOrderDetails(IAnalyticsService analytics, WpOrder order, string eventName, string deviceId)
		{
			// Either lookup may return null, which is why the branch name and location code below
			// use ?. and can be reported as null.
			var fromBranch = GetBranch(order.FromBranchId);
			var toBranch = GetBranch(order.ToBranchId);
			var paymentSettings = Mvx.IoCProvider.Resolve<IPaymentMethodFactory>();
			// This is an exact, case-sensitive match against the status slug, so only "pending"
			// yields true.
			bool isPendingPayment = order.StatusSlug == "pending";

			// A null return from the factory is allowed: "Processing fee" below then falls back to
			// 0.
			var paymentMethod = paymentSettings.GetPaymentMethodFromSlug(order.PaymentMethodSlug, order.User);
			var remarkString = string.Empty;
			if (order.CheckoutAddOns!=null)
			{
				// The Remark add-on is optional. A missing key or a null add-on dictionary both
				// leave the remark as an empty string.
				remarkString = order.CheckoutAddOns.ContainsKey("Remark") ? order.CheckoutAddOns["Remark"].Value : string.Empty;
			}


			// Empty knocked-off collections are reported as null rather than as empty collections,
			// so an empty and a missing list look the same in the event.
			var knockedOffInvoiceIds =
				order.KnockedOffInvoiceIds.IsNullOrEmpty() ? null : order.KnockedOffInvoiceIds;
			var knockedOffInvoiceAmounts =
				order.KnockedOffInvoiceAmounts.IsNullOrEmpty() ? null : order.KnockedOffInvoiceAmounts;
			var knockedOffCreditNoteIds =
				order.KnockedOffCreditNoteIds.IsNullOrEmpty() ? null : order.KnockedOffCreditNoteIds;
			var knockedOffCreditNoteAmounts =
				order.KnockedOffCreditNoteAmounts.IsNullOrEmpty() ? null : order.KnockedOffCreditNoteAmounts;
			
			// "Created at" uses a 24-hour pattern, so a time of 2:05 PM is written as 14:05:00.
			var data = new Dictionary<string, object>{
				{ "Created at", order.CreatedAt.ToString("yyyy-MM-dd HH:mm:ss") },
				{ "Device Id", deviceId },
				{ "From branch", fromBranch?.Name },
				{ "From branch ID", order.FromBranchId },
				{ "From location code", fromBranch?.LocationCode },
				{ "Is pending payment", isPendingPayment },
				{ "Number of line items", order.GetLineItemsCount() },
				{ "Order ID", order.Id },
				{ "Document No.", order.DocumentNumber },
				{ "Temporary Receipt No.", order.TemporaryReceiptNumber },
				{ "Payment method", order.PaymentMethodSlug },
				{ "Cheque Number", order.ChequeNumber },
				{ "Cheque Date", order.ChequeDate },
				{ "Processing fee", paymentMethod?.GetCharges(order.GetTotalAfterDiscount()) ?? 0 },
				{ "Reference", order.Reference },
				{ "Remark", remarkString },
				{ "Shipping fee", order.GetShippingLinesTotal() },
				{ "Status", !string.IsNullOrEmpty(order.Status) ? order.Status : order.StatusSlug },
				{ "Summary", order.GetSummary() },
				{ "To branch", toBranch?.Name },
				{ "To branch ID", order.ToBranchId },
				{ "To location code", toBranch?.LocationCode },
				{ "Total", order.GetTotalAfterDiscount() },
				{ "Payment Total Amount", order.PaymentAmount },
				{ "Total quantity", order.GetTotalQuantity() },
				{ "Total tax", order.GetTotalTax() },
				{ "Payment Remark", order.PaymentRemark },
				{ "Knocked Off Invoice IDs", knockedOffInvoiceIds },
				{ "Knocked Off Invoice Amounts", knockedOffInvoiceAmounts },
				{ "Knocked Off Credit Note IDs", knockedOffCreditNoteIds },
				{ "Knocked Off Credit Note Amounts", knockedOffCreditNoteAmounts },
				{ "Customer ID", order.User?.Id },
				{ "Customer Debtor Code", order.User?.DebtorCode },
				{ "Customer Email", order.User?.Email },
				{ "Customer Name (Company Name)", order.User?.CompanyName }
			};

			// Each line item adds one extra property whose key is its 1-based position, for
			// example index 0 gives "Line Item 1". None of the fixed keys above start this way.
			foreach (var lineItem in order.LineItems)
			{
				// IndexOf returns the first position at which an item compares equal. Each key
				// therefore depends on the items being distinct, because a repeated key makes
				// data.Add throw.
				var index = order.LineItems.IndexOf(lineItem);
				var key = $"Line Item {index + 1}";
				var discounts = new List<string>();
				
				if (!lineItem.Discounts.IsNullOrEmpty())
				{
					foreach (var discount in lineItem.Discounts)
						{
							// Percentage discounts get a percent sign and others are written as
							// the bare value, so 10 percent becomes "10%" and a fixed 10 stays
							// "10". Several discounts are later joined with spaces.
							var discountText = discount.Type == "percentage" ? $"{discount.Value}%" : discount.Value.ToString();
							discounts.Add(discountText);
						}
				}
				
				// Uses the unit of measure when GetUom returns one, and otherwise falls back to
				// the selected option text.
				var selectedUom = lineItem.GetUom()??lineItem.GetSelectedOption();
				var list = new List<string>
				{
					$"[Product Id] {lineItem.Product?.Id}",
					$"[Product Name] {lineItem.Product?.Name}",
					$"[UOM] {selectedUom}",
					$"[Quantity] {lineItem.Quantity}",
					$"[Discounts] {string.Join(" ", discounts)}",
					lineItem.TaxClass == "" ? null : "[Tax Class] " + lineItem.TaxClass,
					"[Subtotal] " + lineItem.Subtotal.ToString("N"),
					"[Total] " + lineItem.Total.ToString("N"),
					lineItem.TaxClass == "" ? null : "[Total Tax] " + lineItem.TotalTax.ToString("N"),
					"[Remark] " + lineItem.GetLineItemRemark()
				};

				list.RemoveAll(i => i.IsNullOrEmpty());
				// Joins the remaining lines with newlines, giving one multi-line string per line
				// item, for example "[Product Id] 5\n[Product Name] Tea\n...".
				var value = String.Join("\n", list);

				data.Add(key, value);
			}

			analytics.TrackEvent(eventName, data);
		}

		/// <summary>
		/// The event name is built from the title, so a title of "Invoice" gives the event "View
		/// Invoice". The id is sent under "Tag" and may be null.
		/// </summary>
		public static void TrackDetails(this IAnalyticsService analytics, string title, string details, int? id)
		{
			analytics.TrackEvent("View " + title, new Dictionary<string, object>
			{
				{ "Content", details },
				{ "Tag", id }
			});
		}

		public static void TrackViewOrderConfirmation(this IAnalyticsService analytics, WpOrder order, string deviceId)
		{
			TrackOrderDetails(analytics, order, "View Order Confirmation", deviceId);
		}

		/// <summary>
		/// Payments are carried as WpOrder objects and reuse the full order builder, so this event
		/// has the same keys as an order event.
		/// </summary>
		public static void TrackViewPaymentConfirmation(this IAnalyticsService analytics, WpOrder payment, string deviceId)
		{
			TrackOrderDetails(analytics, payment, "View Payment Confirmation", deviceId);
		}

		public static void TrackPlacingOrderAgain(this IAnalyticsService analytics, WpOrder order, string deviceId)
		{
			TrackOrderDetails(analytics, order, "Placing Order Again", deviceId);
		}

		public static void TrackUserDetails(this IAnalyticsService analytics, WpUser user)
		{
			analytics.TrackEvent("Company details provided", new Dictionary<string, object>
			{
				{ "Address", string.Join(" ", user.BillingAddress.StreetAddressLine1, user.BillingAddress.StreetAddressLine2) },
				{ "Company", user.BillingAddress.Company },
				{ "Country", user.BillingAddress.Country },
				{ "Email", user.Email },
				{ "Phone", user.BillingAddress.Phone },
				{ "Name", user.GetFullName() },
				{ "State", user.BillingAddress.State },
			});
		}

		public static void TrackDownloadAll(this IAnalyticsService analytics)
		{
			analytics.TrackEvent("Download all");
		}

		public static void TrackNewCustomerShippingAddress(this IAnalyticsService analytics, WpUser user)
		{
			// Takes the last entry of OtherShippingAddresses. When that list is null or empty, an
			// empty WpAddress is used so the event still sends its keys, with default values.
			WpAddress shippingAddress = user.OtherShippingAddresses?.LastOrDefault() ?? new WpAddress();

			analytics.TrackEvent("Added new customer shipping address", new Dictionary<string, object>
			{
				{ "Address", shippingAddress.ToAddressOnlyString() },
				{ "Company", shippingAddress.Company },
				{ "Country", shippingAddress.Country },
				{ "Email", user.Email },
				{ "Phone", shippingAddress.Phone },
				{ "Name", user.GetFullName() },
				{ "State", shippingAddress.State },
			});
		}

		/// <summary>
		/// Same fields as TrackUserDetails plus the user's Id, sent under the "Customer added"
		/// event.
		/// </summary>
		public static void TrackNewCustomer(this IAnalyticsService analytics, WpUser user)
		{
			analytics.TrackEvent("Customer added", new Dictionary<string, object>
			{
				{ "Id", user.Id },
				{ "Address", string.Join(" ", user.BillingAddress.StreetAddressLine1, user.BillingAddress.StreetAddressLine2) },
				{ "Company", user.BillingAddress.Company },
				{ "Country", user.BillingAddress.Country },
				{ "Email", user.Email },
				{ "Phone", user.BillingAddress.Phone },
				{ "Name", user.GetFullName() },
				{ "State", user.BillingAddress.State },
			});
		}

		/// <summary>
		/// The title is used directly as the event name, so each distinct title shows up as its own
		/// event.
		/// </summary>
		public static void TrackError(this IAnalyticsService analytics, string title, string message)
		{
			analytics.TrackEvent(title, new Dictionary<string, object>
			{
				{ "Message", message }
			});
		}

		/// <summary>
		/// The translated label appears both in the event name, for example "Task Failed: Check
		/// In", and in the "Task Name" property. The error text is added after the shared task
		/// fields.
		/// </summary>
		public static void TrackFailedTask(this IAnalyticsService analytics, ITask task, string errorMessage)
		{
			var taskLabel = AppResourceUtil.TranslateToAmericanEnglishIfPossible(task.TaskLabel);
			var data = GetTaskInformation(task);
			data.Add("Error", errorMessage);

			analytics.TrackEvent("Task Failed: " + taskLabel, data);
		}

		public static void TrackPendingTask(this IAnalyticsService analytics, ITask task)
		{
			var taskLabel = AppResourceUtil.TranslateToAmericanEnglishIfPossible(task.TaskLabel);
			var data = GetTaskInformation(task);
			analytics.TrackEvent("Task Pending: " + taskLabel, data);
		}

		public static void TrackPerformedTask(this IAnalyticsService analytics, ITask task)
		{
			var taskLabel = AppResourceUtil.TranslateToAmericanEnglishIfPossible(task.TaskLabel);
			var data = GetTaskInformation(task);
			analytics.TrackEvent("Task: " + taskLabel, data);
		}

		private static Dictionary<string, object> GetTaskInformation(ITask task)
		{
			// The label is translated again here, so callers that also build an event name
			// translate it twice with the same result.
			var taskLabel = AppResourceUtil.TranslateToAmericanEnglishIfPossible(task.TaskLabel);
			var data = new Dictionary<string, object> {
				{ "Task Name", taskLabel },
				{ "Is Part Of Journey Plan", task.IsPartOfJourneyPlan },
				{ "Completed time", task.CompletedAt?.ToLocalTime().Truncate(TimeSpan.TicksPerSecond) },
				{ "Scheduled date", task.ScheduledDate },
				{ "Visitee ID", task.VisiteeId },
				{ "Visitor ID", task.VisitorId },
				{ "Type", task.GetType().Name },
			};

			// Only check-in tasks add coordinates. A check-in without a Location still adds both
			// keys, with null values.
			if (task is CheckInTask checkInTask)
			{
				data.Add("Latitude", checkInTask.Location?.Latitude);
				data.Add("Longitude", checkInTask.Location?.Longitude);
			}

			return data;
		}
		
		/// <summary>
		/// T only supplies the reported type name. Each null supplier, customer, user or exception
		/// becomes an empty string, so the event always carries all seven keys.
		/// </summary>
		public static void TrackUnableToLoadSettings<T>(this IAnalyticsService analytics, string method, AppType applicationName, Supplier supplier, WpUser customer, WpUser user, Exception exception)
		{
			var typeName = typeof(T).Name;
			var supplierName = supplier == null ? string.Empty : supplier.Name;
			var customerName = customer == null ? string.Empty : customer.GetFullName();
			var userName = user == null ? string.Empty : user.Email;
			var exceptionMessage = exception == null ? string.Empty : DebugUtils.GetExceptionMessage(exception);
			
			analytics.TrackEvent(UnableToLoadSettingEventName, new  Dictionary<string, object> {
				{ "applicationName", applicationName },
				{ "typeName", typeName },
				{ "method", method },
				{ "supplierName", supplierName },
				{ "customerName", customerName },
				{ "userName", userName },
				{ "Exception", exceptionMessage }
			});
		}
		
		/// <summary>
		/// The coordinates are passed through as the caller's strings, without parsing. The
		/// customer must be non-null.
		/// </summary>
		public static void TrackUpdatedGpsLocation(this IAnalyticsService analytics, WpUser customer, string oldLatitude, string oldLongitude, string newLatitude, string newLongitude)
		{
			var data = new  Dictionary<string, object> {
				{ "Customer ID", customer.Id },
				{ "Customer Company Name", customer.CompanyName },
				{ "Old Latitude", oldLatitude },
				{ "Old Longitude", oldLongitude },
				{ "New Latitude", newLatitude },
				{ "New Longitude", newLongitude }
			};

			analytics.TrackEvent(UpdateGpsLocationEventName, data);
		}
		
		public static void TrackReportAbsent(this IAnalyticsService analytics, string taskType, int repId, DateTime timestamp, string remark)
		{
			// The absence timestamp is sent as a DateTime value, unlike the preformatted "Created
			// at" string used by the order events.
			var data = new  Dictionary<string, object> {
				{ "Task Type", taskType },
				{ "Representative ID", repId},
				{ "Absence Date", timestamp },
				{ "Remark", remark }
			};
			
			analytics.TrackEvent(ReportAbsentEventName, data);
		}

        /// <summary>
        /// These overloads have no device ID and resolve to the three-argument TrackOrderDetails
        /// extension below, not to the four-argument static one.
        /// </summary>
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
        /// Same lookups and derived values as the four-argument builder, but the event omits device
        /// ID, line items, cheque, payment totals, knocked-off documents and customer fields.
        /// </summary>
        private static void TrackOrderDetails(this IAnalyticsService analytics, WpOrder order, string eventName)
        {
            var fromBranch = GetBranch(order.FromBranchId);
            var toBranch = GetBranch(order.ToBranchId);
            var isPendingPayment = order.StatusSlug == "pending";
            var paymentMethodFactory = Mvx.IoCProvider.Resolve<IPaymentMethodFactory>();
            var paymentMethod = paymentMethodFactory.GetPaymentMethodFromSlug(order.PaymentMethodSlug, order.User);
            string remark = string.Empty;
            if(order.CheckoutAddOns != null)
            {
                remark = order.CheckoutAddOns.ContainsKey("Remark") ? order.CheckoutAddOns["Remark"].Value : string.Empty;
            }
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


        public static void TrackViewOrderConfirmation(this IAnalyticsService analytics, WpOrder order)
        {
            analytics.TrackOrderDetails(order, "View Order Confirmation");
        }


        public static void TrackPlacingOrderAgain(this IAnalyticsService analytics, WpOrder order)
        {
            analytics.TrackOrderDetails(order, "Placing Order Again");
        }


        /// <summary>
        /// Unlike GetStockCountInfo, this always looks the branch up by BranchId and ignores any
        /// attached Branch. The caller chooses the event name, and the event must be non-null.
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


        /// <summary>
        /// This extension overload builds the same task fields as the private GetTaskInformation
        /// above, except that it leaves out "Is Part Of Journey Plan".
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

            // Adds the coordinates for check-in tasks, with the same null handling as the other
            // task builder.
            if (task is CheckInTask checkInTask)
            {
                taskInformation.Add("Latitude", checkInTask.Location?.Latitude);
                taskInformation.Add("Longitude", checkInTask.Location?.Longitude);
            }

            return taskInformation;
        }
	}
}
