/*
 * Supports orders in several ways: it fills in display fields on orders, notes and price history
 * using site and cloud settings, gives offline orders ids and timestamps, and provides true/false
 * tests that lists use to filter documents by payment method, status, creator email, agent code,
 * supplier code and date range. It also turns line items into LineItemViewModel rows, including
 * shipment history, reward points and prices. ToLineItemViewModel is the entry point for building
 * a row. It calls CreateLineItemViewModel once for a plain item, or once for a bundle or composite
 * parent and once for each of its children, and then overwrites the parent's prices from its
 * children. The class keeps no state apart from the injected services.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels;
using System.Collections;
using Humanizer;
using Alvevo.SharedLibrary.Utils;
using System.Collections.ObjectModel;
using Alvevo.SharedLibrary.Services;
using LiteDB;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Resources;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
namespace Alvevo.Arclight.Base.Core.Services
{
    /// <summary>
    /// Provides all the helpers and modifiers for the order domain
    /// </summary>
    public class OrderIntegrityService : IOrderIntegrityService
    {
        #region Constants

        public const string StatusString = "Status";
        public const string PropertyDataMappingTypeString = "property";
        public const string CustomFieldDataMappingTypeString = "custom_field";
        public const string CheckoutAddonDataMappingTypeString = "checkout_addon";
        public const string AnnotationDataMappingTypeString = "annotation";
        public const string DateRangeString = "Date Range";
        public const string VisibilityString = "Visibility";
        public const string DisplayInfoString = "Display";
        public const string TripStartedScheduledDateRangeString = "Trip Started Scheduled Date Range";

        #endregion

        #region Fields

        /// <summary>
        /// Settings are read through _settings on every call and nothing from them is cached here,
        /// so each method sees whatever the settings service holds at that moment.
        /// </summary>
        private readonly IAppConfigurationService _appConfiguration;
        private readonly IBranchRepository _branchRepository;
        private readonly IDatabaseService _database;
        private readonly ILineItemPriceExecutor _lineItemPriceExecutor;
        private readonly IRewardService _reward;
        private readonly ISettingsService _settings;
        private readonly ISessionService _session;
        private readonly ITaxService _taxService;
        private readonly IProductRepository _productRepository;
        private readonly IProductIntegrityService _productIntegrity;

        #endregion

        #region Constructors

        /// <summary>
        /// Stores the injected services as given. Every method reads only from these readonly
        /// fields, so one instance can serve any number of calls in any order.
        /// </summary>
        public OrderIntegrityService(
            IAppConfigurationService appConfiguration,
            IBranchRepository branchRepository,
            IDatabaseService database,
            ILineItemPriceExecutor lineItemPriceExecutor,
            IRewardService reward,
            ISettingsService settings,
            ISessionService session,
            ITaxService taxService,
            IProductRepository productRepository,
            IProductIntegrityService productIntegrity
        )
        {
            _appConfiguration = appConfiguration;
            _branchRepository = branchRepository;
            _database = database;
            _lineItemPriceExecutor = lineItemPriceExecutor;
            _reward = reward;
            _settings = settings;
            _session = session;
            _taxService = taxService;
            _productRepository = productRepository;
            _productIntegrity = productIntegrity;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Annotates each order in place, in list order, through the single-order overload. The
        /// list itself is not replaced or reordered.
        /// </summary>
        public void Annotate(IList<WpOrder> orders)
        {
            foreach (var order in orders)
            {
                Annotate(order);
            }
        }

        /// <summary>
        /// Fills the order's display fields. Each value is taken from settings when a match exists
        /// and otherwise falls back to the order's own raw value.
        /// </summary>
        public void Annotate(WpOrder order)
        {
            var currencyCode = order.CurrencyCode;

            // Currency Format
            var currencyFormat = _settings.SiteMeta.Store?.Meta.SupportedCurrencies
                .FirstOrDefault(c => c.Currency == currencyCode)?.CurrencyFormat;
            order.CurrencySymbol = currencyFormat ?? currencyCode;

            // annotate for document numbers
            order.DocumentNumbersString = order.GetDisplayDocumentNumbers();

            // annotate for external document number
            order.ExternalDocumentNumberString = order.ExternalDocumentNumber;

            // annotate for status name
            order.Status = _settings.SettingsPortal.CustomOrderStatuses?.FirstOrDefault(s => s.Slug == order.StatusSlug)?.Name ?? order.StatusSlug;
        }

        /// <summary>
        /// Stamps the owning order id onto every note so that notes can be stored or matched apart
        /// from their order. A null or empty list is left untouched.
        /// </summary>
        public void Annotate(IList<WpOrderNote> orderNotes, int orderId)
        {
            if (!orderNotes.IsNullOrEmpty())
            {
                foreach (var orderNote in orderNotes)
                {
                    orderNote.OrderId = orderId;
                }
            }
        }

        /// <summary>
        /// Prepares an order that is created offline. It sets the creation and offline timestamps,
        /// applies the currently configured currency code and, when needed, assigns a local id
        /// through GetNextOfflineOrderId.
        /// </summary>
        public void AnnotateOfflineOrderInformation(Supplier supplier, WpOrder order, string orderDatabaseKey)
        {

            // A null document type is treated as empty, so it never counts as a payment.
            var documentType = order.DocumentTypeSlug ?? "";
            // The check is a substring match, so any document type slug containing "payment" keeps
            // its existing CreatedAt. The time is overwritten only when its Kind is Unspecified,
            // which is what a default DateTime has. All other document types always get the
            // current UTC time.
            if (documentType.Contains("payment"))
            {
                if(order.CreatedAt.Kind == DateTimeKind.Unspecified)
                {
                    order.CreatedAt = DateTime.UtcNow;
                }
            }
            else
            {
                order.CreatedAt = DateTime.UtcNow;
            }
            order.OfflineableTimestamp = DateTime.UtcNow;
            order.CurrencyCode = _settings.CurrencyCode;
            // Only orders without a positive id get a generated one. Orders that already carry a
            // server id keep it.
            if (order.Id <= 0)
            {
                order.Id = GetNextOfflineOrderId(supplier, orderDatabaseKey);
            }
        }

        /// <summary>
        /// Copies UpdatedAt into the field used as the paging cursor, so that later changes to
        /// UpdatedAt don't move an order between pages already loaded.
        /// </summary>
        public void AnnotateLastUpdateForPagination(IList<WpOrder> orders)
        {
            foreach (var i in orders)
            {
                i.LastUpdateForPagination = i.UpdatedAt;
            }
        }

        /// <summary>
        /// Draft orders and other orders are numbered differently. Drafts get a positive
        /// count-based id. All others get an id one below the collection's current minimum, so
        /// local ids count down and do not reach the positive range.
        /// </summary>
        private int GetNextOfflineOrderId(Supplier supplier, string orderDatabaseKey)
        {
            orderDatabaseKey = orderDatabaseKey ?? "";
            // The key comparison ignores case, so "draft" and "DRAFT" also take this path. A null
            // key was turned into an empty string just above.
            if ("Draft".Equals(orderDatabaseKey, StringComparison.OrdinalIgnoreCase))
            {
                var query = LiteDbQueryBuilder.NewQuery();
                query.Equals("IsDraftOrder", true);
                var draftOrders = _database.Get<WpOrder>(supplier.Subdomain, query.ToQuery())
                                    ?? new List<WpOrder>();
                // Draft ids are the number of stored drafts plus one. With four stored drafts, the
                // next draft gets id 5. A null query result counts as zero drafts, which gives 1.
                return draftOrders.Count + 1;
            }
            var col = _database.GetProjectCollection<WpOrder>(supplier.Subdomain, orderDatabaseKey);
            var collectionCount = 0;
            try
            {
                // If Min throws, the error is only printed and the count stays 0. The method then
                // returns -1, the same value it returns when the lowest stored id is 0. When the
                // lowest id is -3, the new id is -4.
                collectionCount = col.Min();
            }
            catch (Exception e)
            {
                PrintingService.PrintDebugInfo(e);
            }
            return collectionCount - 1;
        }

        /// <summary>
        /// The only annotation applied to price history is the per-document line item index.
        /// </summary>
        public void Annotate(IList<WpPriceHistoryItem> priceHistory)
        {
            AnnotateLineItemIndexPerDocument(priceHistory);
        }

        private void AnnotateLineItemIndexPerDocument(IList<WpPriceHistoryItem> priceHistory)
        {
            // GroupBy keeps input order both for groups and for the items inside them. Each item
            // is numbered by its position within its own document's group, not across the whole
            // list. For items A (doc 1), B (doc 2) and C (doc 1), A and C get consecutive indexes
            // and B gets the first index of its own group.
            foreach (var documentLineItems in priceHistory.GroupBy(item => item.DocumentNumber))
            {
                documentLineItems.ForEach((item, i) =>
                {
                    item.LineItemIndex = i;
                });
            }
        }

        /// <summary>
        /// Gets the default <c>OrderStatus.Name</c> for <c>IsDefaultForOrdering</c> configured in WorkFlow under CloudSettings.
        /// </summary>
        /// <returns>Returns default ordering order status slug.</returns>
        public string GetDefaultStatusSlugForOrderingFromWorkflow(WpUser currentUser)
        {
            // Takes the first non-null workflow constraint that is the default for ordering and
            // applies to this user, and uses the first "to" status of that constraint. When no
            // constraint matches, the result is null and the method returns "processing".
            var statusSlug = _settings.CloudSettings.Ordering.WorkflowConstraints
                .FirstOrDefault(c => c != null && c.IsDefaultForOrdering() && c.IsFor(currentUser))
                ?.OrderStatuses.To[0];
            return statusSlug ?? "processing";
        }

        /// <summary>
        /// Maps a slug to its custom status name and returns the slug unchanged when no custom
        /// status has that slug.
        /// </summary>
        public string GetStatusName(string statusSlug)
        {
            var statusName = _settings.SettingsPortal.CustomOrderStatuses.FirstOrDefault(s => s.Slug == statusSlug)
                                 ?.Name ?? statusSlug;
            return statusName;
        }
        
        /// <summary>
        /// Taken together with the helper below, this works as follows. A null method returns
        /// false. When SkipPendingStatus is on, the result is always false. Otherwise it is true
        /// for any method with a payment flow, and true for a pay-later method without one. For
        /// example, a cash method without a payment flow and not pay-later returns false.
        /// </summary>
        public bool ShouldForcePendingStatus(IPaymentMethod paymentMethod)
        {
            if (paymentMethod == null)
            {
                return false;
            }

            if (ShouldForcePendingStatusWithoutPaymentFlow(paymentMethod))
            {
                return true;
            }

            // if skip pending status is true, it shouldn't be set to pending status
            return !_settings.CloudSettings.SettingsPayment.SkipPendingStatus && paymentMethod.HasPaymentFlow;
        }
        
        /// <summary>
        /// Handles only methods without a payment flow. Among those, only pay-later forces pending,
        /// and only while pending is not skipped.
        /// </summary>
        private bool ShouldForcePendingStatusWithoutPaymentFlow(IPaymentMethod paymentMethod)
        {
            if (paymentMethod.HasPaymentFlow)
            {
                return false;
            }
            return paymentMethod is PayLaterPaymentMethod &&
                !_settings.CloudSettings.SettingsPayment.SkipPendingStatus;
        }

        /// <summary>
        /// The status slug is checked against the sets in a fixed order: payment, invoice, credit
        /// note, then sales order. If a slug appears in more than one set, the first match decides
        /// the type. Slugs found in no set, including null, return NotRelated.
        /// </summary>
        public PaymentRelatedDocumentType GetPaymentRelatedDocumentType(WpOrder order)
        {
            var statusSlug = order.StatusSlug;
            if (WpOrderStatuses.PaymentRelatedStatusSlugs.Contains(statusSlug))
            {
                return PaymentRelatedDocumentType.Payment;
            }

            if (WpOrderStatuses.InvoiceRelatedStatusSlugs.Contains(statusSlug))
            {
                return PaymentRelatedDocumentType.Invoice;
            }

            if (WpOrderStatuses.CreditNoteRelatedStatusSlugs.Contains(statusSlug))
            {
                return PaymentRelatedDocumentType.CreditNote;
            }
            
            if (WpOrderStatuses.SalesOrderStatusSlugs.Contains(statusSlug))
            {
                return PaymentRelatedDocumentType.SalesOrder;
            }

            return PaymentRelatedDocumentType.NotRelated;
        }

        /// <summary>
        /// Maps a guided stock document group code to the kind of location on the other side. Both
        /// customer stock-out codes, with and without invoice, give Customer. Any unrecognised code
        /// gives NoWhere.
        /// </summary>
        public LocationType GetLocationTypeBasedOnCode(string code)
        {
            switch (code)
            {
                case "guided_stock_in_from_customer":
                case "guided_stock_out_to_customer":
                    return LocationType.Customer;
                case "guided_stock_out_to_customer_invoice":
                    return LocationType.Customer;
                case "guided_stock_in_from_supplier":
                    return LocationType.Supplier;
                case "guided_stock_in_from_location":
                case "guided_stock_out_to_location":
                    return LocationType.Branch;
                default:
                    return LocationType.NoWhere;
            }
        }

        /// <summary>
        /// Returns the location type for a status slug by finding which guided stock group, in the
        /// requested direction, lists that status in one of its views. Groups are checked in
        /// configured order and the first match wins. If no group matches, the result is Invalid,
        /// which is different from NoWhere.
        /// </summary>
        public LocationType GetStockOperationLocationTypeBasedOnStatus(string statusSlug, bool isStockIn)
        {
            // This empty list is always replaced by one of the two sets of three codes below.
            // Which set is used depends only on isStockIn.
            var validDocumentStatusesForLocationCode = new List<string>();
            if (!isStockIn)
            {
                validDocumentStatusesForLocationCode = new List<string>
                {
                    "guided_stock_out_to_customer",
                    "guided_stock_out_to_location",
                    "guided_stock_out_to_customer_invoice",
                };
            }
            else
            {
                validDocumentStatusesForLocationCode = new List<string>
                {
                    "guided_stock_in_from_customer",
                    "guided_stock_in_from_supplier",
                    "guided_stock_in_from_location",
                };
            }

            var documentViewGroups = _settings.CloudSettings.Ordering.DocumentViewConfiguration.DocumentViewGroups;
            var documentViews = _settings.CloudSettings.Ordering.DocumentViewConfiguration
                .GetDocumentViews(_appConfiguration);
            foreach (var group in documentViewGroups)
            {
                if (validDocumentStatusesForLocationCode.Contains(group.Code))
                {
                    var viewCodes = group.DocumentViewCodes;
                    // Collects the status slugs of every document view whose code belongs to this
                    // group. A group whose views list the slug "x" therefore matches a document
                    // with status "x" even when the slug comes from only one of those views.
                    var allowedStatuses = documentViews.Where(i => viewCodes.Contains(i.Code)).SelectMany(s => s.Statuses)
                        .Select(status => status.Slug).ToList();
                    if (allowedStatuses.Contains(statusSlug))
                    {
                        return GetLocationTypeBasedOnCode(group.Code);
                    }
                }
            }

            return LocationType.Invalid;
        }

        /// <summary>
        /// Filters by payment method.
        /// </summary>
        /// <param name="wpOrder">Order.</param>
        /// <param name="paymentMethodSlugs">Payment method slugs.</param>
        /// <returns><c>true</c>, if by payment method predicate was filtered, <c>false</c> otherwise.</returns>
        public bool FilterByPaymentMethodPredicate(WpOrder wpOrder, IList<string> paymentMethodSlugs)
        {
            // A null or empty filter lets every order pass.
            if (paymentMethodSlugs == null || !paymentMethodSlugs.Any())
            {
                return true;
            }

            // An order without a payment method is compared as an empty string, so it passes only
            // a filter that contains "".
            var paymentMethod = wpOrder.PaymentMethodSlug ?? string.Empty;
            return paymentMethodSlugs.Contains(paymentMethod);
        }

        /// <summary>
        /// Filters by document status predicate.
        /// </summary>
        /// <param name="wpOrder">WpOrder.</param>
        /// <param name="statuses">Statuses.</param>
        /// <returns><c>true</c>, if by document status predicate was filtered, <c>false</c> otherwise.</returns>
        public bool FilterByDocumentStatusPredicate(WpOrder wpOrder, IList<string> statuses)
        {
            // A null or empty status filter lets every order through. Otherwise the order's slug
            // must appear in the list exactly as written.
            if (statuses == null || !statuses.Any())
            {
                return true;
            }

            return statuses.Contains(wpOrder.StatusSlug);
        }

        /// <summary>
        /// Decides whether documents are limited to those the current user created. In Drive this
        /// always applies. Elsewhere it applies only when the rep agent-code setting is on and the
        /// user is not a super representative. A missing setting counts as off.
        /// </summary>
        private bool ShouldFilterBasedOnCreatedByEmail(WpUser currentUser)
        {
            if (_appConfiguration.IsDrive)
            {
                return true;
            }

            var shouldShowDocumentsBasedOnAgentCode = _settings.CloudSettings.Ordering.ShowDocumentsBasedOnAgentCode?.Rep ?? false;
            return shouldShowDocumentsBasedOnAgentCode && !currentUser.IsSuperRepresentative();
        }

        /// <summary>
        /// When creator filtering does not apply, every document passes. When it applies, the
        /// creator email is compared with the current user's email.
        /// </summary>
        public bool ShouldFilterBasedOnCreatedByEmailPredicate(WpUser currentUser, string createdByEmail)
        {
            if (ShouldFilterBasedOnCreatedByEmail(currentUser))
            {
                var currentUserEmail = currentUser.Email;
                return FilterByCreatedByEmailPredicate(createdByEmail, currentUserEmail);
            }

            return true;
        }

        /// <summary>
        /// Same as the overload below with the arguments reordered, using this service's own
        /// settings.
        /// </summary>
        public bool IsVisibleToCurrentUserInBoRep(WpUser currentUser, WpOrder order, bool isRep)
        {
            return IsVisibleToCurrentUserInBoRep(order, currentUser, isRep, _settings);
        }

        /// <summary>
        /// A run of early returns makes the document visible for non-reps, when agent-code
        /// filtering is off, for orders with a blank agent code, and for super representatives.
        /// Only then must the user's agent codes contain the order's code. A user with null agent
        /// codes does not see the document.
        /// </summary>
        public bool IsVisibleToCurrentUserInBoRep(WpOrder order, WpUser user, bool isRep, ISettingsService settings)
        {
            if (!isRep)
            {
                return true;
            }
            
            var shouldShowDocumentsBasedOnAgentCode = settings.CloudSettings.Ordering.ShowDocumentsBasedOnAgentCode?.Rep ?? false;
            if (!shouldShowDocumentsBasedOnAgentCode)
            {
                return true;
            }
            
            if (string.IsNullOrWhiteSpace(order.AgentCode))
            {
                return true;
            }
            
            if (user.IsSuperRepresentative())
            {
                return true;
            }
            
            return user.AgentCodes?.Contains(order.AgentCode) ?? false;
        }
        
        public bool FilterByCreatedByEmailPredicate(string createdByEmail, string currentUserEmail)
        {
            if (string.IsNullOrWhiteSpace(createdByEmail))
            {
                return true;
            }

            if (createdByEmail == currentUserEmail)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null or empty list of supplier codes lets every split group pass. Otherwise the group
        /// must be listed exactly.
        /// </summary>
        public bool FilterBySupplierCodePredicate(string orderSplitGroup, IList<string> supplierCodes)
        {
            if (supplierCodes == null || !supplierCodes.Any())
            {
                return true;
            }

            return supplierCodes.Contains(orderSplitGroup);
        }

        /// <summary>
        /// Supplier codes are checked only when orders are split by "supplier_code". In any other
        /// split mode every order passes, whatever codes are given.
        /// </summary>
        public bool ShouldFilterBySupplierCodePredicate(string orderSplitGroup, IList<string> supplierCodes)
        {
            var isUsingSupplierCodeAsOrderSplit =
                _settings.CloudSettings.Ordering.OrderSplitMode == "supplier_code";

            return !isUsingSupplierCodeAsOrderSplit || FilterBySupplierCodePredicate(orderSplitGroup, supplierCodes);
        }

        /// <summary>
        /// Filters by date range predicate.
        /// </summary>
        /// <returns><c>true</c>, if by date range predicate was filtered, <c>false</c> otherwise.</returns>
        /// <param name="orderCreatedAt">Order created at.</param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        public bool FilterByDateRangePredicate(DateTime orderCreatedAt, DateTime? startDate, DateTime? endDate)
        {
            // Only calendar dates are compared and times are dropped, so both ends of the range
            // are inclusive. An order created late in the evening of the end day still passes.
            var date = orderCreatedAt.Date;
            if (!startDate.HasValue && !endDate.HasValue)
            {
                return true;
            }

            // When only one bound is given, the range is open on the other side. Having neither
            // bound lets every order pass.
            if (!endDate.HasValue)
            {
                return date >= startDate.Value.Date;
            }

            if (!startDate.HasValue)
            {
                return date <= endDate.Value.Date;
            }

            return date >= startDate.Value.Date && date <= endDate.Value.Date;
        }

        /// <summary>
        /// Returns the colour of the first view status with this slug, with "#" put in front of the
        /// stored hex value, for example "FF0000" becomes "#FF0000". If no status has the slug, it
        /// returns null.
        /// </summary>
        public string GetStatusColor(IList<WpCloudDocumentViewStatus> statuses, string statusSlug)
        {
            var order = statuses.FirstOrDefault(x => x.Slug == statusSlug);
            if (order != null)
            {
                return "#" + order.ColorHex;
            }
            return null;
        }

        /// <summary>
        /// Finds the representative by the id of the order's user and returns their full name. The
        /// result is empty when the order has no user or the user is not among the representatives
        /// given.
        /// </summary>
        public string GetRepresentativeNameFromOrder(WpOrder order, IList<WpUser> representatives)
        {
            if (order.User != null)
            {
                var repId = order.User.Id;
                var result = representatives.FirstOrDefault(r => r.Id == repId);

                if (result != null)
                {
                    return result.GetFullName();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Determines whether this instance is valide payment the specified i.
        /// </summary>
        /// <returns><c>true</c> if this instance is valide payment the specified i; otherwise, <c>false</c>.</returns>
        /// <param name="i">The i.</param>
        public bool IsValidPayment(WpOrder i)
        {
            // Whether a payment is valid depends only on its status slug being in the valid
            // payment set.
            var statusSlug = i.StatusSlug;
            return WpOrderStatuses.ValidPaymentStatusSlugs.Contains(statusSlug);
        }

        /// <summary>
        /// Determines if WpOrder is submission.
        /// </summary>
        /// <param name="source">WpOrderViewModel source.</param>
        public static bool IsSubmission(WpOrder source)
        {
            if (source == null)
            {
                return false;
            }

            // The document type slug is checked first, as given. Then the status slug is checked
            // after trimming. Both comparisons ignore case, so a status of " Submission " matches
            // a set entry "submission".
            var documentTypeSlug = source.DocumentTypeSlug ?? "";
            if (WpOrderStatuses.SubmissionStatusSlugs
                .Any(i => i.Equals(documentTypeSlug, StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }

            var statusSlug = (source.StatusSlug ?? "").Trim();
            return WpOrderStatuses.SubmissionStatusSlugs
                .Any(i => i.Equals(statusSlug, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Prepares an inserted assembly order. It sets the destination branch id (0 when no
        /// destination is given), records that id in a "to_branch" meta entry on the first line
        /// item, which is the finished good, and points each later component line item at the
        /// variation that matches its SKU. It always returns true.
        /// </summary>
        public bool UpdateStockItemAssemblyOrder(Supplier supplier, WpOrder inserted, WpBranch selectedDestinationLocation)
        {
            var locationId = selectedDestinationLocation?.Id ?? 0;
            inserted.ToBranchId = locationId;
            var finishGoodLineItem = GetFinishGoodOrderLineItem(inserted);
            var lineItemMetas = finishGoodLineItem.Meta ?? new List<WpLineItemMeta>();
            // The key lookup ignores case and treats a null key as empty. An existing entry is
            // updated in place, so a second call does not add a duplicate.
            var toBranchMeta = lineItemMetas.FirstOrDefault(i =>
                "to_branch".Equals(i.Key ?? "", StringComparison.OrdinalIgnoreCase));
            var toBranchLabel = locationId.ToString();
            if (toBranchMeta != null)
            {
                toBranchMeta.Value = toBranchLabel;
            }
            else
            {
                toBranchMeta = new WpLineItemMeta { Key = "to_branch", Label = "to_branch", Value = toBranchLabel };
                lineItemMetas.Add(toBranchMeta);
            }
            // update product id on composite line items
            var lineItems = inserted.LineItems;
            for (var i = 0; i < lineItems.Count; i++)
            {
                // Index 0 is the finished good and keeps its product id. Only component lines are
                // changed.
                if (i > 0)
                {
                    var lineItem = lineItems[i];
                    var productId = lineItem.ProductId;
                    var sku = lineItem.Sku;
                    // A component is left unchanged when its product can't be found or no
                    // variation has its SKU. Otherwise its ProductId is swapped for the
                    // variation's id.
                    var product = _productRepository.GetProduct(supplier, productId);
                    if (product != null)
                    {
                        var selectedVariation = product.GetVariationByVariationSku(sku);
                        if (selectedVariation != null)
                        {
                            var selectedVariationId = selectedVariation.Id;
                            lineItem.ProductId = selectedVariationId;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces a null LineItems with an empty list as a side effect, then returns the first
        /// line item, which is treated as the finished good. It returns null when there are no line
        /// items.
        /// </summary>
        internal static WpLineItem GetFinishGoodOrderLineItem(WpOrder inserted)
        {
            inserted.LineItems ??= new List<WpLineItem>();
            if (inserted.LineItems.Count > 0)
            {
                return inserted.LineItems[0];
            }
            return null;
        }

        /// <summary>
        /// The comparer is created from the sorting method even when the list ends up empty. A null
        /// or empty input returns a new empty list, never null. OrderBy is a stable sort, so items
        /// that compare as equal keep their input order.
        /// </summary>
        public List<LineItemViewModel> GetSortedItemViewModels(List<LineItemViewModel> limeItemVms, string sortingMethod)
        {
            var comparer = new Comparers.LineItemViewModelComparer(sortingMethod);

            if (limeItemVms.IsNullOrEmpty())
            {
                return new List<LineItemViewModel>();
            }

            return limeItemVms.OrderBy(vm => vm, comparer).ToList();
        }

        /// <summary>
        /// Converts WpLineItem to LineItemViewModel
        /// </summary>
        /// <param name="currentSupplier">Current supplier.</param>
        /// <param name="parentOrder">Order.</param>
        /// <param name="mode">Mode.</param>
        /// <param name="isSalesReturnOrder">Is sales return order.</param>
        /// <param name="isRedeemMode">Is current mode dispensary</param>
        /// <param name="canViewPrice">Is price viewable by user.</param>
        /// <param name="isRewardAvailable">Is reward available.</param>
        /// <param name="isPriceAvailableSalesReturn">Is price available for sales return at the time of return.</param>
        /// <param name="shouldShowPricesRelatedInformation">Indicates whether to show price related information.</param>
        /// <param name="currencySymbol">Currency symbol.</param>
        /// <param name="lineItem">Line item.</param>
        /// <param name="childItems">Child items.</param>
        /// <param name="branches">Branches.</param>
        /// <param name="canForceViewPrice">Can force view price.</param>
        /// <param name="isStatusLabelDisabled">True if status label should be disabled, otherwise false.</param>
        public LineItemViewModel ToLineItemViewModel(
            Supplier currentSupplier,
            OrderViewModel parentOrder,
            Mode mode,
            bool isSalesReturnOrder,
            bool isRedeemMode,
            bool canViewPrice,
            bool isRewardAvailable,
            bool isPriceAvailableSalesReturn,
            bool shouldShowPricesRelatedInformation,
            string currencySymbol,
            WpLineItem lineItem,
            IEnumerable<WpLineItem> childItems,
            IList<WpBranch> branches = null,
            bool canForceViewPrice = false,
            bool isStatusLabelDisabled = false)
        {
            // Converts one line item into a row. Parents get their children attached as
            // PackageItems and their prices rolled up from those children. Children return null
            // here, because they appear only inside their parent's PackageItems.
            var productId = lineItem.ProductId;
            var product = lineItem.Product;
            // This is read before the repository fallback below, so it reflects only a product
            // already attached to the line item. A product loaded from the repository leaves it
            // false.
            var isPricedIndividually = product?.IsPricedIndividually ?? false;
            if (product == null)
            {
                product = _productRepository.GetProduct(_session.Supplier, productId);
            }
            if (lineItem.IsParent)
            {
                var parentViewModel = CreateLineItemViewModel(
                    currentSupplier,
                    parentOrder,
                    mode,
                    isSalesReturnOrder,
                    isRedeemMode,
                    canViewPrice,
                    isRewardAvailable,
                    isPriceAvailableSalesReturn,
                    shouldShowPricesRelatedInformation,
                    currencySymbol,
                    lineItem,
                    product,
                    branches,
                    canForceViewPrice,
                    isStatusLabelDisabled);
                var packageItems = new ObservableCollection<LineItemViewModel>();
                var childrenLineItems = new List<WpLineItem>();
                if (lineItem.IsBundleParent)
                {
                    // If the line item has a list of temporary bundle children, the children are
                    // matched by temporary parent id. Otherwise they are matched by the saved
                    // parent line item id.
                    childrenLineItems = lineItem.TemporaryBundleChildrenLineItemIds != null
                        ? childItems.Where(c => c.TemporaryParentLineItemId == lineItem.TemporaryId).ToList()
                        : childItems.Where(c => c.BundleParentLineItemId == lineItem.LineItemId).ToList();
                    for (var i = 0; i < childrenLineItems.Count; i++)
                    {
                        var childProduct = new WpProduct();
                        if (product != null)
                        {
                            var bundleProducts = product.BundleProductDetails.BundleProducts;
                            // Child products are matched to the bundle definition by position.
                            // Child i takes the i-th bundle product. Children beyond the end of
                            // the definition, or any child when the parent has no product, are
                            // looked up by their own product id.
                            if (bundleProducts.Count() > i)
                            {
                                childProduct = bundleProducts.ElementAt(i).Product;
                            }
                            else
                            {
                                childProduct = _productRepository.GetProduct(_session.Supplier, childrenLineItems[i].ProductId);
                            }
                        }
                        else
                        {
                            childProduct = _productRepository.GetProduct(_session.Supplier, childrenLineItems[i].ProductId);
                        }
                        var childViewModel = CreateLineItemViewModel(
                            currentSupplier,
                            parentOrder,
                            mode,
                            isSalesReturnOrder,
                            isRedeemMode,
                            canViewPrice,
                            isRewardAvailable,
                            isPriceAvailableSalesReturn,
                            shouldShowPricesRelatedInformation,
                            currencySymbol,
                            childrenLineItems[i],
                            childProduct,
                            branches,
                            canForceViewPrice,
                            isStatusLabelDisabled);
                        // The "- " prefix marks a row as a package child in the display name. For
                        // example, "Bolt" is shown as "- Bolt".
                        childViewModel.ProductDisplayName = $"- {childViewModel.ProductDisplayName}";
                        packageItems.Add(childViewModel);
                    }
                }
                else
                {
                    // Composite children are chosen the same way as bundle children, by temporary
                    // id while unsaved and otherwise by the composite parent line item id.
                    childrenLineItems = lineItem.TemporaryCompositeChildrenLineItemIds != null
                        ? childItems.Where(c => c.TemporaryParentLineItemId == lineItem.TemporaryId).ToList()
                        : childItems.Where(c => c.CompositeParentLineItemId == lineItem.LineItemId).ToList();
                    for (var i = 0; i < childrenLineItems.Count; i++)
                    {
                        // get product associated with composite line item
                        var childProduct = new WpProduct();
                        if (product != null)
                        {
                            // Each component's products are searched, in order, for one that
                            // contains the child's product or variation id, and the search stops
                            // at the first match. A null product id is searched as 0.
                            foreach (var component in product.CompositeProductDetails.CompositeComponents)
                            {
                                childProduct = component.Products.Where(product => product.ContainsProductOrVariationId(childrenLineItems[i].ProductId ?? default)).FirstOrDefault();
                                if (childProduct != null)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            childProduct = _productRepository.GetProduct(_session.Supplier, childrenLineItems[i].ProductId);
                        }
                        var childViewModel = CreateLineItemViewModel(
                            currentSupplier,
                            parentOrder,
                            mode,
                            isSalesReturnOrder,
                            isRedeemMode,
                            canViewPrice,
                            isRewardAvailable,
                            isPriceAvailableSalesReturn,
                            shouldShowPricesRelatedInformation,
                            currencySymbol,
                            childrenLineItems[i],
                            childProduct,
                            branches,
                            canForceViewPrice,
                            isStatusLabelDisabled);
                        childViewModel.ProductDisplayName = $"- {childViewModel.ProductDisplayName}";
                        packageItems.Add(childViewModel);
                    }
                    // A composite parent's reward points are its children's points weighted by
                    // their quantities. Children with 10 points × 2 and 5 points × 1 give 25.
                    // Bundle parents keep the points computed for the bundle itself.
                    if (isRewardAvailable)
                    {
                        parentViewModel.RewardPoints = packageItems.Sum(x => x.RewardPoints * x.Quantity);
                    }
                }
                parentViewModel.PackageItems = packageItems;

                // Parent prices are rebuilt from the children when the parent's stored total and
                // subtotal are both zero, or when its product is priced individually. An
                // overwritten unit price only replaces the unit prices and the tax-inclusive
                // total. Otherwise the parent keeps the prices CreateLineItemViewModel gave it.
                var hasParentZeroTotalAndSubtotal = (lineItem.Total == decimal.Zero && lineItem.Subtotal == decimal.Zero) || isPricedIndividually;
                var unitPriceIsOverwritten = lineItem?.UnitPriceIsOverwritten ?? false;
                if (hasParentZeroTotalAndSubtotal)
                {
                    var parentQuantity = parentViewModel.Quantity;
                    // Children's totals are spread over the parent quantity, with 0 treated as 1
                    // to avoid dividing by zero. With a parent quantity of 2 and child totals of
                    // 30 and 10, the unit price is 15 + 5 = 20.
                    parentQuantity = parentQuantity == 0 ? 1 : parentQuantity;
                    var unitPrice = childrenLineItems.Sum(c => c.Total / parentQuantity);
                    parentViewModel.ProductRegularPrice = childrenLineItems.Sum(c => c.Subtotal / parentQuantity);
                    parentViewModel.ProductTaxInclusiveRegularPrice = childrenLineItems.Sum(c => c.GetTaxInclusiveTotalBeforeDiscount() / parentQuantity);
                    parentViewModel.ProductUnitPrice = unitPrice;
                    parentViewModel.ProductTaxInclusiveUnitPrice = childrenLineItems.Sum(c => c.GetTaxInclusiveTotalAfterDiscount() / parentQuantity);
                    // Unlike the unit prices, this total is not divided by the parent quantity. It
                    // is the sum of every child's total plus its tax.
                    parentViewModel.TaxInclusiveTotal = childrenLineItems.Sum(c => c.Total + c.TotalTax);
                }
                else if (unitPriceIsOverwritten)
                {
                    parentViewModel.ProductUnitPrice = lineItem.UnitPrice;
                    parentViewModel.ProductTaxInclusiveUnitPrice = lineItem.GetTaxInclusiveTotalAfterDiscount();

                    parentViewModel.TaxInclusiveTotal = childrenLineItems.Sum(c => c.Total + c.TotalTax);
                }

                return parentViewModel;
            }

            return lineItem.IsChild
                ? null
                : CreateLineItemViewModel(
                    currentSupplier,
                    parentOrder,
                    mode,
                    isSalesReturnOrder,
                    isRedeemMode,
                    canViewPrice,
                    isRewardAvailable,
                    isPriceAvailableSalesReturn,
                    shouldShowPricesRelatedInformation,
                    currencySymbol,
                    lineItem,
                    product,
                    branches,
                    canForceViewPrice,
                    isStatusLabelDisabled);
        }

        /// <summary>
        /// Builds a single row from a line item and its product. It works out the attribute shown
        /// and the selected variation, reward points, shipment history, catch weight, weight per
        /// unit, location and the price display flags, then sets them all on a new
        /// LineItemViewModel.
        /// </summary>
        public LineItemViewModel CreateLineItemViewModel(
            Supplier currentSupplier,
            OrderViewModel parentOrder,
            Mode mode,
            bool isSalesReturnOrder,
            bool isRedeemMode,
            bool canViewPrice,
            bool isRewardAvailable,
            bool isPriceAvailableSalesReturn,
            bool shouldShowPricesRelatedInformation,
            string currencySymbol,
            WpLineItem lineItem,
            WpProduct product,
            IList<WpBranch> branches = null,
            bool canForceViewPrice = false,
            bool isStatusLabelDisabled = false
            )
        {
            var firstAttributeOptionName = lineItem.GetFirstAttributeOptionNameFromMeta();
            var visibleAttributeOptionName = string.Empty;
            var selectedVisibleAttributeOption = string.Empty;
            WpVariation selectedVariation = null;
            // When no branch list is passed, the branches are loaded here, so callers building
            // many rows can pass a list once to avoid a load per row.
            var allBranches = branches ?? _branchRepository.GetBranches(currentSupplier, false);
            var branchId = 0;
            // Attribute resolution only runs when the line item meta names a first attribute. Only
            // one of the three cases below can apply, depending on whether the line item is a
            // child and whether meta for that attribute exists.
            if (firstAttributeOptionName != null)
            {
                var attributeMeta = lineItem.GetLineItemMetaBasedOnKey(firstAttributeOptionName);
                visibleAttributeOptionName = attributeMeta?.Label;
                selectedVisibleAttributeOption = attributeMeta?.Value;
                // For a child without attribute meta, the row shows the first option of the
                // product's first visible attribute (the lookup is called with true), and the
                // product's allowed variation is the selected variation.
                if (lineItem.IsChild && product != null && attributeMeta == null)
                {
                    var firstVisibleAttribute = _productIntegrity.GetFirstVisibleProductAttribute(product, true);
                    if (firstVisibleAttribute != null)
                    {
                        var allowedVariation = product.AllowedVariation;
                        selectedVisibleAttributeOption = firstVisibleAttribute.Options.FirstOrDefault();
                        visibleAttributeOptionName = firstVisibleAttribute.Name;
                        selectedVariation = allowedVariation;
                    }
                }
                else if (product != null && attributeMeta == null)
                {
                    var firstVisibleAttribute = _productIntegrity.GetFirstVisibleProductAttribute(product, false);
                    if (firstVisibleAttribute != null)
                    {
                        // For other items without attribute meta, the variation is the one whose
                        // id equals the line item's product id. The label and option are taken
                        // from that variation's attribute with the same id as the first visible
                        // attribute.
                        var variation = product.Variations.FirstOrDefault(v => v.Id == lineItem.ProductId);
                        var variationAttribute = variation?.Attributes?.FirstOrDefault(attribute => attribute.Id == firstVisibleAttribute.Id);
                        visibleAttributeOptionName = variationAttribute?.Name;
                        selectedVisibleAttributeOption = variationAttribute?.Option;
                        selectedVariation = variation;
                    }
                }
                else if (product != null && attributeMeta != null && product.IsVariable)
                {
                    // When meta exists for a variable product, the variation is the one that has
                    // an attribute matching both the meta label and the meta value, ignoring case.
                    // The label may match with or without the "pa_" prefix. For example, label
                    // "pa_color" and value "Red" match an attribute named "color" with option
                    // "red".
                    var visibleAttributeOptionNameWithoutPa = visibleAttributeOptionName;
                    if (visibleAttributeOptionName.StartsWith("pa_", StringComparison.OrdinalIgnoreCase))
                    {
                        visibleAttributeOptionNameWithoutPa = visibleAttributeOptionName.Replace("pa_", string.Empty, StringComparison.OrdinalIgnoreCase);
                    }
                    selectedVariation = product.Variations.FirstOrDefault(variation => variation.Attributes.Any(attribute =>
                    {
                        var attributeName = attribute.Name ?? "";
                        var attributeOption = attribute.Option ?? "";
                        var isSameName = attributeName.Equals(visibleAttributeOptionName, StringComparison.OrdinalIgnoreCase)
                            || attributeName.Equals(visibleAttributeOptionNameWithoutPa, StringComparison.OrdinalIgnoreCase);
                        var isSameOption = attributeOption.Equals(selectedVisibleAttributeOption, StringComparison.OrdinalIgnoreCase);
                        return isSameName && isSameOption;
                    }));
                }
            }
            // For generic products, if either the attribute name or the option is still empty,
            // both are set to the product's unit of measure, so the row always shows a value.
            if (lineItem.IsGenericProduct())
            {
                if (string.IsNullOrEmpty(visibleAttributeOptionName) || string.IsNullOrEmpty(selectedVisibleAttributeOption))
                {
                    visibleAttributeOptionName = lineItem.GetGenericProductUom();
                    selectedVisibleAttributeOption = lineItem.GetGenericProductUom();
                }
            }
            var rewardPoints = 0M;
            // Despite its name, this flag is true only when the user can view prices, rewards are
            // available and a price is available. It controls both reward calculation and the view
            // model's price behaviour.
            var isNotRedeemMode = canViewPrice && isRewardAvailable && isPriceAvailableSalesReturn;
            // Reward points are worked out only in Confirmation mode. Bundles are priced by the
            // bundle calculation and other products by the selected variation, both from the
            // stored unit price. A negative result becomes zero.
            if (mode == Mode.Confirmation && isNotRedeemMode)
            {
                rewardPoints = product?.IsBundle == true
                    ? _reward.GetRewardPointsForBundle(product, lineItem.UnitPrice)
                    : _reward.GetRewardPoints(selectedVariation, lineItem.UnitPrice);
                rewardPoints = rewardPoints < decimal.Zero ? decimal.Zero : rewardPoints;
            }
            var (overallShippingItemDetails, shipmentDetails) = GetShipmentHistory(lineItem.PartialOrderDetails);
            // The meta value is parsed as a decimal with 0 as the default, and a missing key also
            // gives 0.
            var catchWeightQuantity =
                DecimalUtil.Parse(lineItem.GetLineItemMetaBasedOnKey("catch_weight_quantity")?.Value, 0) ??
                0;
            var catchWeightUom =
                lineItem.GetLineItemMetaBasedOnKey("catch_weight_uom")?.Value ?? string.Empty;
            // The stored weight is for the whole line and is divided back to a per-unit weight,
            // with the divisor at least 1 so that a zero quantity does not divide by zero. A
            // weight of 12 for 4 units gives 3, and the result is rounded to 4 places below.
            var productWeight = lineItem.Weight / Math.Max(1, lineItem.Quantity);
            var imageUrl = selectedVariation?.GetSmallThumbnailImageUrl() ?? product?.GetSmallThumbnailImageUrl();
            var isRedeemPointVisible = isRedeemMode && isPriceAvailableSalesReturn;
            // Both the base and the unit price are shown only when the settings ask for base
            // prices, a variation is selected whose conversion rate is above 1, and the user can
            // view a price that is available.
            var shouldDisplayBothPrices = shouldShowPricesRelatedInformation && _settings.CloudSettings.SettingsCatalog.ShowBaseUnitPrice && selectedVariation != null && selectedVariation.ConversionRate > 1 && isPriceAvailableSalesReturn && canViewPrice;
            var countQuantity = lineItem.GetMetaValueBasedOnKey("count_quantity");
            var countUom = lineItem.GetMetaValueBasedOnKey("count_uom");
            // If the destination meta does not parse as an integer, branchId stays 0, and
            // ToLocation is null unless a branch has id 0.
            int.TryParse(lineItem.GetLineItemToLocation(), out branchId);
            // Price history needs the "read_price_histories" permission and a selected customer,
            // on top of being able to view prices. canForceViewPrice grants it regardless.
            var canViewPriceHistory = canViewPrice
                && _session.CurrentUser.Can("read_price_histories")
                && _session.SelectedCustomer != null;
            return new LineItemViewModel(_productIntegrity, _lineItemPriceExecutor, lineItem.Discounts, shouldDisplayBothPrices, isNotRedeemMode, canViewPrice, false, isSalesReturnOrder)
            {
                ProductUnitPrice = mode != Mode.Confirmation && lineItem.Quantity != 0 ? lineItem.Total / lineItem.Quantity : lineItem.UnitPrice,
                ProductRegularPrice = lineItem.GetUnitPriceBeforeDiscount(),
                Product = product,
                ProductAttributeOptionName = visibleAttributeOptionName,
                ProductSelectedAttributeOption = selectedVisibleAttributeOption,
                CurrencySymbol = currencySymbol,
                ImageUrl = imageUrl,
                ProductDisplayName = lineItem.GetDisplayName() ?? product?.ProductDisplayName,
                ProductSku = lineItem.GetDisplaySku() ?? product?.Sku,
                Quantity = lineItem.Quantity,
                Parent = parentOrder,
                OverallShippingItemDetails = overallShippingItemDetails,
                ShipmentDetails = shipmentDetails,
                IsPackageParent = lineItem.IsParent,
                Remark = lineItem.GetLineItemRemark(),
                ToLocation = allBranches.FirstOrDefault(x => x.Id == branchId)?.Name,
                ReturnReason = lineItem.GetLineItemReturnReason(),
                BatchNumber = lineItem.GetBatchNumber(),
                SerialNumbers = lineItem.GetSerialNumbers(),
                DeliveryAddress = lineItem.ShippingAddress,
                ProductTaxInclusiveRegularPrice = lineItem.GetTaxInclusiveUnitPriceBeforeDiscount(),
                ProductTaxInclusiveUnitPrice = lineItem.GetTaxInclusiveUnitPriceAfterDiscount(),
                ShouldDisplayPriceInclusiveOfTax = _settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax,
                ShouldShowPricesRelatedInformation = shouldShowPricesRelatedInformation && !isRedeemMode,
                TaxInclusiveTotal = lineItem.Total + lineItem.TotalTax,
                TaxName = _taxService.GetTaxName(lineItem.TaxClass),
                TaxRate = lineItem.TaxRate,
                EnableEditCartItemUI = _settings.CloudSettings.SettingsCart.EnableEditCartItemUI,
                Status = lineItem.GetLineItemStatus(),
                LineItemStatusLabel = lineItem.GetStatusString(),
                UnitRedeemPoints = lineItem.UnitRedeemPoints,
                IsRedeemMode = isRedeemPointVisible,
                IsRedeemPointVisible = false,
                RewardPoints = rewardPoints,
                CountQuantity = countQuantity,
                CountUom = countUom,
                ProductWeight = Math.Round(productWeight, 4),
                WeightUnit = _settings.SiteMeta.Store.Meta.WeightUnit,
                SelectedVariation = selectedVariation,
                CatchWeightQuantity = catchWeightQuantity,
                CatchWeightUom = catchWeightUom,
                TransferredFromOrderId = lineItem.GetTransferredFromOrderId(),
                TransferredQuantity = lineItem.Quantity - lineItem.UntransferredQuantity,
                UntransferredQuantity = lineItem.UntransferredQuantity,
                LineItemId = lineItem.LineItemId,
                SelectedIncotermType = lineItem.GetLineItemIncoterm(IncotermMode.Type),
                SelectedIncotermFrom = lineItem.GetLineItemIncoterm(IncotermMode.From),
                SelectedIncotermTo = lineItem.GetLineItemIncoterm(IncotermMode.To),
                PriceApprovalType = GetLineItemPriceApprovalType(lineItem),
                PriceApprovalStatus = lineItem.PriceApprovalStatus,
                CanViewPriceHistory = canViewPriceHistory || canForceViewPrice,
                IsStatusLabelDisabled = isStatusLabelDisabled
            };
        }

        /// <summary>
        /// Gets shipment history for a line item
        /// </summary>
        /// <returns>The shipment history.</returns>
        /// <param name="partialOrders">Partial orders.</param>
        public (IList<ShipmentStockDetailItemViewModel> overallShippingItemDetails, IList<ShipmentDetailItemViewModel> shipmentDetails)
            GetShipmentHistory(IList<WpPartialOrderDetail> partialOrders)
        {
            // Returns one detail entry per partial shipment, plus the shipped, received and
            // damaged totals across all of them. A null input gives (null, null). An empty list
            // gives two empty lists, because the zero totals produce no rows.
            var shipmentDetails = new List<ShipmentDetailItemViewModel>();
            var overallShippingDetails = new WpPartialOrderDetail();
            if (partialOrders == null)
            {
                return (null, null);
            }
            foreach (var partialOrder in partialOrders)
            {
                //  show individual shipment details
                shipmentDetails.Add(new ShipmentDetailItemViewModel
                {
                    InvoiceId = partialOrder.InvoiceId,
                    DateInString = partialOrder.Date.GetDateString(false),
                    ShippingDetails = GetShippingDetails(partialOrder)
                });
                // calculate overall shipping detail
                overallShippingDetails.ShippedQuantity += partialOrder.ShippedQuantity;
                // The totals add up every partial order. Shipments of 5 and 3, with 4 and 3
                // received, give 8 shipped and 7 received. Damaged stays 0 and gets no row.
                overallShippingDetails.ReceivedQuantity += partialOrder.ReceivedQuantity;
                overallShippingDetails.DamagedQuantity += partialOrder.DamagedQuantity;
            }
            return (GetShippingDetails(overallShippingDetails), shipmentDetails);
        }

        /// <summary>
        /// Gets the shipping details
        /// </summary>
        /// <returns>The shipping details.</returns>
        /// <param name="shippingDetail">Shipping detail.</param>
        public IList<ShipmentStockDetailItemViewModel> GetShippingDetails(WpPartialOrderDetail shippingDetail)
        {
            // Adds rows only for quantities that are not zero, always in the order Shipped,
            // Received, Damaged. A null detail gives null rather than an empty list.
            if (shippingDetail == null)
            {
                return null;
            }
            var details = new List<ShipmentStockDetailItemViewModel>();
            if (shippingDetail.ShippedQuantity != decimal.Zero)
            {
                details.Add(new ShipmentStockDetailItemViewModel
                {
                    Name = AppResource.Shipped,
                    Quantity = shippingDetail.ShippedQuantity
                });
            }
            if (shippingDetail.ReceivedQuantity != decimal.Zero)
            {
                details.Add(new ShipmentStockDetailItemViewModel
                {
                    Name = AppResource.Received,
                    Quantity = shippingDetail.ReceivedQuantity
                });
            }
            if (shippingDetail.DamagedQuantity != decimal.Zero)
            {
                details.Add(new ShipmentStockDetailItemViewModel
                {
                    Name = AppResource.Damaged,
                    Quantity = shippingDetail.DamagedQuantity
                });
            }
            return details;
        }

        public PriceApprovalType GetLineItemPriceApprovalType(WpLineItem lineItem)
        {
            // A line item without an approval status needs no approval. The slug "not-required"
            // also means no approval is needed. Any other slug means minimum price approval.
            var priceApprovalStatus = lineItem.PriceApprovalStatus;
            if (priceApprovalStatus == null)
            {
                return PriceApprovalType.None;
            }
            return priceApprovalStatus.Slug.Equals("not-required") ? PriceApprovalType.None : PriceApprovalType.MinimumPriceApproval;
        }

        #endregion
    }
}
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
