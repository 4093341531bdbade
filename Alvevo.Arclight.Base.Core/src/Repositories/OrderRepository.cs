/*
 * Keeps a per-supplier local LiteDB cache of orders and order-like documents (invoices, payments,
 * credit notes, sales orders, price history, order notes and taken-order markers), each store
 * addressed by the supplier's subdomain. Read methods build filters with LiteDbQueryBuilder and
 * query the cache through IDatabaseService. Fetch-and-cache methods pull records from
 * IFetchService and write them through UpsertOrder, UpsertOrders or ReplaceBulkOrders, which
 * annotate each record and first delete cached document records that share a number with the
 * incoming ones. Offline orders live in extra collections named by a key and matched by Reference,
 * while drafts sit in the main order collection. Recent document numbers and the "latest fetched"
 * flag go to IOrderFetchingManager, and cache changes are announced through Xamarin.Forms
 * MessagingCenter.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.SharedLibrary.ExtensionMethods;
using Alvevo.SharedLibrary.Services;
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    public class OrderRepository : IOrderRepository
    {
        /// <summary>
        /// Every read and write below goes through this service, passing supplier.Subdomain so each
        /// supplier's records stay in their own store; some overloads also take a collection key
        /// for offline orders.
        /// </summary>
        private readonly IDatabaseService _database;
        private readonly IFetchService _fetch;
        /// <summary>
        /// Read only during paginated fetching, to stop the loop when the active supplier changes
        /// or is cleared partway through.
        /// </summary>
        private readonly ISessionService _session;
        /// <summary>
        /// Annotates records before they are written and decides per-user visibility of documents;
        /// writes in this class call it before touching the database.
        /// </summary>
        private readonly IOrderIntegrityService _orderIntegrity;
        /// <summary>
        /// Wraps the price-history fetch so repeated calls for the same debtor can be throttled.
        /// </summary>
        private readonly ICooldownService _cooldown;
        private readonly ISettingsService _settings;
        /// <summary>
        /// Receives running numbers, recent document-number lists per document type and the flag
        /// that marks the latest payment-related documents as fetched.
        /// </summary>
        private readonly IOrderFetchingManager _orderFetching;
        private readonly ITripAnnotationService _tripAnnotationService;

        public const int DocumentIndex = 0;
        public const int DocumentSize = 100;

        public OrderRepository(IDatabaseService database, IFetchService fetch, IOrderIntegrityService orderIntegrity, ICooldownService cooldown, ISettingsService settings, ISessionService session, IOrderFetchingManager orderFetching, ITripAnnotationService tripAnnotationService)
        {
            _database = database;
            _fetch = fetch;
            _session = session;
            _orderIntegrity = orderIntegrity;
            _cooldown = cooldown;
            _settings = settings;
            _orderFetching = orderFetching;
            _tripAnnotationService = tripAnnotationService;
        }

        /// <summary>
        /// Looks up a cached order by its id in the supplier's main order collection, without
        /// touching the network.
        /// </summary>
        public WpOrder GetOrder(Supplier supplier, int id)
        {
            return _database.GetById<WpOrder>(supplier.Subdomain, id);
        }

        /// <summary>
        /// Returns cached orders whose DocumentNumber equals the given value and whose status is
        /// one of the trip-save-valid slugs; the slugs are wrapped as BsonValue because the In
        /// condition takes BSON values.
        /// </summary>
        public IList<WpOrder> GetTripRelatedOrdersBasedOnDocumentId(Supplier supplier, string documentNumber)
        {
            var qb = LiteDbQueryBuilder.NewQuery();
            qb.Equals(nameof(WpOrder.DocumentNumber), documentNumber);
            qb.In(nameof(WpOrder.StatusSlug), WpOrderStatuses.TripSaveValidStatusSlugs.Select(v => new BsonValue(v)).ToArray());
            return _database.Get<WpOrder>(supplier.Subdomain, qb.ToQuery());
        }

        /// <summary>
        /// Lists cached invoice records, meaning orders with a non-empty InvoiceId and an
        /// invoice-related status. A null supplier yields a new empty list instead of a query.
        /// </summary>
        public IList<WpOrder> GetInvoiceOrders(Supplier supplier)
        {
            if (supplier != null)
            {
                LiteDbQueryBuilder queryBuilder = LiteDbQueryBuilder.NewQuery();
                // Both the empty string and null are excluded, since a stored InvoiceId can hold
                // either when no invoice exists.
                queryBuilder.Not(nameof(WpOrder.InvoiceId), string.Empty);
                queryBuilder.Not(nameof(WpOrder.InvoiceId), null);
                queryBuilder.In(nameof(WpOrder.StatusSlug), WpOrderStatuses.InvoiceRelatedStatusSlugs.Select(v => new BsonValue(v)).ToArray());
                var query = queryBuilder.ToQuery();
                return _database.Get<WpOrder>(supplier.Subdomain, query);
            }

            return new List<WpOrder>();
        }

        /// <summary>
        /// Same shape as GetInvoiceOrders, but keyed on TemporaryReceiptNumber and the
        /// payment-related status slugs; a null supplier gives an empty list.
        /// </summary>
        public IList<WpOrder> GetPaymentOrdersWithTemporaryReceiptNumber(Supplier supplier)
        {
            if (supplier != null)
            {
                LiteDbQueryBuilder queryBuilder = LiteDbQueryBuilder.NewQuery();
                queryBuilder.Not(nameof(WpOrder.TemporaryReceiptNumber), string.Empty);
                queryBuilder.Not(nameof(WpOrder.TemporaryReceiptNumber), null);
                queryBuilder.In(nameof(WpOrder.StatusSlug), WpOrderStatuses.PaymentRelatedStatusSlugs.Select(v => new BsonValue(v)).ToArray());
                var query = queryBuilder.ToQuery();
                return _database.Get<WpOrder>(supplier.Subdomain, query);
            }

            return new List<WpOrder>();
        }

        /// <summary>
        /// Same shape again, keyed on CreditNoteId and the credit-note-related status slugs.
        /// </summary>
        public IList<WpOrder> GetCreditNoteDocuments(Supplier supplier)
        {
            if (supplier != null)
            {
                LiteDbQueryBuilder queryBuilder = LiteDbQueryBuilder.NewQuery();
                queryBuilder.Not(nameof(WpOrder.CreditNoteId), string.Empty);
                queryBuilder.Not(nameof(WpOrder.CreditNoteId), null);
                queryBuilder.In(nameof(WpOrder.StatusSlug), WpOrderStatuses.CreditNoteRelatedStatusSlugs.Select(v => new BsonValue(v)).ToArray());
                var query = queryBuilder.ToQuery();
                return _database.Get<WpOrder>(supplier.Subdomain, query);
            }

            return new List<WpOrder>();
        }

        /// <summary>
        /// Matches on InvoiceId like GetInvoiceOrders, but filters by
        /// WpOrderStatuses.InvoiceStatusSlugs instead of InvoiceRelatedStatusSlugs, so the two
        /// methods can return different sets.
        /// </summary>
        public IList<WpOrder> GetCreditApprovalRelatedOrders(Supplier supplier)
        {
            if (supplier != null)
            {
                LiteDbQueryBuilder queryBuilder = LiteDbQueryBuilder.NewQuery();
                queryBuilder.Not(nameof(WpOrder.InvoiceId), string.Empty);
                queryBuilder.Not(nameof(WpOrder.InvoiceId), null);
                queryBuilder.In(nameof(WpOrder.StatusSlug), WpOrderStatuses.InvoiceStatusSlugs.Select(v => new BsonValue(v)).ToArray());

                var query = queryBuilder.ToQuery();
                return _database.Get<WpOrder>(supplier.Subdomain, query);
            }

            return new List<WpOrder>();
        }

        /// <summary>
        /// Counts cached orders, optionally limited to one UserId and to a set of status slugs.
        /// Null or empty statusSlugs adds no status condition.
        /// </summary>
        public int CountOrders(Supplier supplier, int? userId = null, IList<string> statusSlugs = null)
        {
            try
            {
                LiteDbQueryBuilder queryBuilder = LiteDbQueryBuilder.NewQuery();
                if (userId.HasValue)
                {
                    queryBuilder.Equals(nameof(WpOrder.UserId), userId);
                }

                if (statusSlugs != null && statusSlugs.Any())
                {
                    queryBuilder.In(nameof(WpOrder.StatusSlug),
                        statusSlugs.Select(v => new BsonValue(v)).ToArray());
                }

                return _database.Count<WpOrder>(supplier.Subdomain, queryBuilder.ToQuery());
            }
            catch (Exception e)
            {
                // Any failure, a null supplier included, is printed and reported as a count of 0,
                // so callers cannot tell a failed count from an empty cache.
                PrintingService.PrintDebugInfo(e);
                return 0;
            }
        }

        /// <summary>
        /// Returns cached orders created on a single local calendar day, dayOffset days before
        /// today, with optional user, status and text filters.
        /// </summary>
        public IList<WpOrder> GetOrdersForToday(Supplier supplier, int dayOffset, int? userId = null, IList<string> statusSlugs = null, string filterText = null, bool canFullfillOrders = false)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            // Example: with dayOffset 1 the range starts at yesterday's local midnight and ends
            // one second before today's local midnight, both converted to UTC before they are
            // compared with CreatedAt.
            var from = DateTime.Today.AddDays(-dayOffset).ToUniversalTime();
            var to = from.AddDays(1).AddSeconds(-1).ToUniversalTime();
            queryBuilder.GreaterThanOrEqual(nameof(WpOrder.CreatedAt), from);
            queryBuilder.LessThan(nameof(WpOrder.CreatedAt), to);

            if (userId.HasValue)
            {
                if (canFullfillOrders)
                {
                    // When the user can fulfil orders, an order matches if the user either placed
                    // it (UserId) or is its fulfiller (FulfillerId); otherwise only UserId is
                    // checked.
                    queryBuilder.Or(
                        LiteDbQueryBuilder.NewQuery().Equals(nameof(WpOrder.UserId), userId).ToQuery(),
                        LiteDbQueryBuilder.NewQuery().Equals(nameof(WpOrder.FulfillerId), userId).ToQuery()
                        );
                }
                else
                {
                    queryBuilder.Equals(nameof(WpOrder.UserId), userId);
                }
            }

            if (statusSlugs != null && statusSlugs.Any())
            {
                queryBuilder.In(nameof(WpOrder.StatusSlug),
                    statusSlugs.Select(v => new BsonValue(v)).ToArray());
            }

            // The text is lowercased and compared as a substring against the id string and the
            // three lowercased expression fields, so a hit in any one of the four is enough.
            if (!string.IsNullOrEmpty(filterText))
            {
                filterText = filterText.ToLower();
                queryBuilder.Or(
                    LiteDbQueryBuilder.NewQuery().Contains(nameof(WpOrder.IdString), filterText).ToQuery(),
                    LiteDbQueryBuilder.NewQuery().Contains(nameof(WpOrder.CompanyNameLowerExpression), filterText).ToQuery(),
                    LiteDbQueryBuilder.NewQuery().Contains(nameof(WpOrder.DocumentNumbersStringLowerExpression), filterText).ToQuery(),
                    LiteDbQueryBuilder.NewQuery().Contains(nameof(WpOrder.ExternalDocumentNumbersStringLowerExpression), filterText).ToQuery());
            }

            return _database.Get<WpOrder>(supplier.Subdomain, queryBuilder.ToQuery());
        }

        /// <summary>
        /// General history filter over the cache. Each parameter that is given adds one condition,
        /// and a null or empty list adds nothing.
        /// </summary>
        public IList<WpOrder> GetOrdersBasedOnFilter(Supplier supplier, int? userId = null, IList<string> statusSlugs = null, DateTime? startDate = null, DateTime? endDate = null, IList<string> reps = null, string filterText = null, bool canFullfillOrders = false, IList<string> driversEmail = null)
        {
            LiteDbQueryBuilder queryBuilder = LiteDbQueryBuilder.NewQuery();
            if (userId.HasValue)
            {
                if (canFullfillOrders)
                {
                    queryBuilder.Or(
                        LiteDbQueryBuilder.NewQuery().Equals(nameof(WpOrder.UserId), userId).ToQuery(),
                        LiteDbQueryBuilder.NewQuery().Equals(nameof(WpOrder.FulfillerId), userId).ToQuery()
                        );
                }
                else
                {
                    queryBuilder.Equals(nameof(WpOrder.UserId), userId);
                }
            }

            if (statusSlugs != null && statusSlugs.Any())
            {
                queryBuilder.In(nameof(WpOrder.StatusSlug), statusSlugs.Select(v => new BsonValue(v)).ToArray());
            }

            if (startDate != null)
            {
                // The start date is inclusive and the end date exclusive, so an order created
                // exactly at endDate is left out.
                queryBuilder.GreaterThanOrEqual(nameof(WpOrder.CreatedAt), (DateTime)startDate);
            }

            if (endDate != null)
            {
                queryBuilder.LessThan(nameof(WpOrder.CreatedAt), (DateTime)endDate);
            }

            if (reps != null && reps.Any())
            {
                // Reps are matched by the email stored in CreatedByEmail, not by user id.
                queryBuilder.In(nameof(WpOrder.CreatedByEmail), reps.Select(v => new BsonValue(v)).ToArray());
            }

            if (driversEmail != null && driversEmail.Any())
            {
                // Drivers are matched by TripDriverEmail, which trip annotation sets on orders.
                queryBuilder.In(nameof(WpOrder.TripDriverEmail), driversEmail.Select(v => new BsonValue(v)).ToArray());
            }

            if (!string.IsNullOrEmpty(filterText))
            {
                filterText = filterText.ToLower();
                queryBuilder.Or(
                    LiteDbQueryBuilder.NewQuery().Contains(nameof(WpOrder.IdString), filterText).ToQuery(),
                    LiteDbQueryBuilder.NewQuery().Contains(nameof(WpOrder.CompanyNameLowerExpression), filterText).ToQuery(),
                    LiteDbQueryBuilder.NewQuery().Contains(nameof(WpOrder.DocumentNumbersStringLowerExpression), filterText).ToQuery(),
                    LiteDbQueryBuilder.NewQuery().Contains(nameof(WpOrder.ExternalDocumentNumbersStringLowerExpression), filterText).ToQuery());
            }

            return _database.Get<WpOrder>(supplier.Subdomain, queryBuilder.ToQuery());
        }

        /// <summary>
        /// Core cached-order query behind many other methods here. Besides filtering, it rewrites
        /// each result's Status into a display name.
        /// </summary>
        public IList<WpOrder> GetOrders(Supplier supplier, IList<string> includeStatusSlugs = null, IList<string> excludeStatusSlugs = null, int? userId = null, int? fulfillerId = null, string filterText = null, DateTime? startDate = null, DateTime? endDate = null)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            if (includeStatusSlugs != null)
            {
                // Only null skips this condition; a non-null list is always turned into an In
                // condition.
                queryBuilder.In(nameof(WpOrder.StatusSlug), includeStatusSlugs.Select(v => new BsonValue(v)).ToArray());
            }

            if (excludeStatusSlugs != null)
            {
                // The exclude list is wrapped in Not around an In, so any order whose slug appears
                // in the list is dropped.
                queryBuilder.Not(Query.In(nameof(WpOrder.StatusSlug), excludeStatusSlugs.Select(v => new BsonValue(v)).ToArray()));
            }

            List<WpOrder> listOfOrders;

            if (userId != null)
            {
                queryBuilder.Equals(nameof(WpOrder.UserId), userId);
            }

            // fulfillerId matches either the placing user or the fulfiller, the same pairing
            // GetOrdersForToday uses when fulfilment is allowed.
            if (fulfillerId != null)
            {
                queryBuilder.Or(
                    LiteDbQueryBuilder.NewQuery().Equals(nameof(WpOrder.UserId), fulfillerId).ToQuery(),
                    LiteDbQueryBuilder.NewQuery().Equals(nameof(WpOrder.FulfillerId), fulfillerId).ToQuery()
                    );
            }

            if (!string.IsNullOrEmpty(filterText))
            {
                filterText = filterText.ToLower();
                queryBuilder.Or(
                    LiteDbQueryBuilder.NewQuery().Contains(nameof(WpOrder.IdString), filterText).ToQuery(),
                    LiteDbQueryBuilder.NewQuery().Contains(nameof(WpOrder.CompanyNameLowerExpression), filterText).ToQuery(),
                    LiteDbQueryBuilder.NewQuery().Contains(nameof(WpOrder.DocumentNumbersStringLowerExpression), filterText).ToQuery(),
                    LiteDbQueryBuilder.NewQuery().Contains(nameof(WpOrder.ExternalDocumentNumbersStringLowerExpression), filterText).ToQuery());
            }

            if (startDate != null)
            {
                queryBuilder.GreaterThanOrEqual(nameof(WpOrder.CreatedAt), (DateTime)startDate);
            }

            if (endDate != null)
            {
                queryBuilder.LessThan(nameof(WpOrder.CreatedAt), (DateTime)endDate);
            }

            listOfOrders = _database.Get<WpOrder>(supplier.Subdomain, queryBuilder.ToQuery());

            foreach (WpOrder resultOrder in listOfOrders)
            {
                // Example: for a slug found in the portal's CustomOrderStatuses, Status becomes
                // that entry's Name; for a slug with no entry, Status is set to the slug itself.
                // The change is made on the returned objects only and is not written back.
                resultOrder.Status = _settings.SettingsPortal.CustomOrderStatuses.FirstOrDefault(s => s.Slug == resultOrder.StatusSlug)?.Name ?? resultOrder.StatusSlug;
            }

            return listOfOrders;
        }

        /// <summary>
        /// Splits the cache into two parts by DocumentStatusSlugs: payment-related requests include
        /// only those statuses and all others exclude them, so between them the two calls cover
        /// every status.
        /// </summary>
        public IList<WpOrder> GetOrders(Supplier supplier, bool isPaymentRelatedOrders, int? userId = null, string filterText = null, DateTime? startDate = null, DateTime? endDate = null)
        {
            if (isPaymentRelatedOrders)
            {
                return GetOrders(supplier, includeStatusSlugs: WpOrderStatuses.DocumentStatusSlugs, userId: userId,
                    filterText: filterText, startDate: startDate, endDate: endDate);
            }

            return GetOrders(supplier, excludeStatusSlugs: WpOrderStatuses.DocumentStatusSlugs, userId: userId,
                filterText: filterText, startDate: startDate, endDate: endDate);
        }
        
        /// <summary>
        /// Loads cached orders by primary key; "_id" is LiteDB's id field. When ids is null no id
        /// condition is added.
        /// </summary>
        public IList<WpOrder> GetOrders(Supplier supplier, IList<int> ids)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            if (ids != null)
            {
                queryBuilder.In("_id", ids.Select(x => new BsonValue(x)).ToArray());
            }

            return _database.Get<WpOrder>(supplier.Subdomain, queryBuilder.ToQuery());
        }
        
        /// <summary>
        /// Concatenates pending orders from the "Pending" offline collection with drafts; pending
        /// orders come first and no duplicate removal is done.
        /// </summary>
        public IList<WpOrder> GetPendingAndDraftOrders(Supplier currentSupplier, int? userId, string searchText = null)
        {
            IList<WpOrder> pendingOrders = GetOfflineOrders(currentSupplier, "Pending", userId, searchText);
            IList<WpOrder> draftOrders = GetOfflineOrders(currentSupplier, "Draft", userId, searchText);

            List<WpOrder> combinedOrders = new List<WpOrder>();

            combinedOrders.AddRange(pendingOrders);
            combinedOrders.AddRange(draftOrders);

            return combinedOrders;
        }

        /// <summary>
        /// Reads offline orders for a collection key. The key "Draft" is handled differently:
        /// drafts are kept in the main order collection and marked by IsDraftOrder, while any other
        /// key names its own collection.
        /// </summary>
        public IList<WpOrder> GetOfflineOrders(Supplier supplier, string orderDatabaseKey, int? userId = null, string filterText = null)
        {
            var q2 = LiteDbQueryBuilder.NewQuery();

            if (userId != null)
            {
                q2.Equals(nameof(WpOrder.UserId), userId);
            }

            if (!string.IsNullOrEmpty(filterText))
            {
                var isId = LiteDbQueryBuilder.NewQuery().Contains(nameof(WpOrder.IdString), filterText);
                var isCompanyName = LiteDbQueryBuilder.NewQuery().Contains(nameof(WpOrder.CompanyNameLowerExpression), filterText);
                var isDocumentNumberLowerExpression = LiteDbQueryBuilder.NewQuery().Contains(nameof(WpOrder.DocumentNumbersStringLowerExpression), filterText);
                var isExternalDocumentNumbersStringLowerExpression = LiteDbQueryBuilder.NewQuery().Contains(nameof(WpOrder.ExternalDocumentNumbersStringLowerExpression), filterText);
                q2.Or(isId.ToQuery(), isCompanyName.ToQuery(), isDocumentNumberLowerExpression.ToQuery(), isExternalDocumentNumbersStringLowerExpression.ToQuery());
            }

            // The check is case-sensitive and throws if orderDatabaseKey is null.
            if (orderDatabaseKey.Equals("Draft"))
            {
                var q1 = LiteDbQueryBuilder.NewQuery().Equals(nameof(WpOrder.IsDraftOrder), true);
                // ANDs the draft flag with everything q2 already holds, so the user and text
                // filters still apply to drafts.
                q2.And(q1.ToQuery(), q2.ToQuery());

                return _database.Get<WpOrder>(supplier.Subdomain, q2.ToQuery());
            }

            // Non-draft keys use the overload that takes a collection name, so the same query runs
            // against that separate collection.
            return _database.Get<WpOrder>(supplier.Subdomain, orderDatabaseKey, q2.ToQuery());
        }

        /// <summary>
        /// Reads one offline order by id from the collection named by orderDatabaseKey.
        /// </summary>
        public WpOrder GetOfflineOrder(Supplier supplier, int id, string orderDatabaseKey)
        {
            return _database.GetById<WpOrder>(supplier.Subdomain, orderDatabaseKey, id);
        }

        /// <summary>
        /// Caches one server order. Annotation runs first so derived fields exist before the write.
        /// </summary>
        public void UpsertOrder(Supplier supplier, WpOrder order)
        {
            _orderIntegrity.Annotate(order);

            // The delete has to run before the upsert. It removes cached document records that
            // share a payment, invoice, credit-note, document or temporary receipt number with the
            // incoming order, and if it ran after the upsert, the just-written order would match
            // its own numbers and be deleted.
            DeleteMatchingPaymentRelatedDocumentsInCache(supplier, new List<WpOrder>() { order });
            _database.Upsert(supplier.Subdomain, order);
        }

        /// <summary>
        /// Bulk version of UpsertOrder with the same order of steps: annotate, remove cached
        /// records with matching document numbers, then upsert all.
        /// </summary>
        public void UpsertOrders(Supplier supplier, IList<WpOrder> orders)
        {
            _orderIntegrity.Annotate(orders);

            DeleteMatchingPaymentRelatedDocumentsInCache(supplier, orders);
            _database.Upsert(supplier.Subdomain, orders);
        }

        /// <summary>
        /// Hands the order to the fetching manager, which owns running-number state; nothing is
        /// written to the cache here.
        /// </summary>
        public void UpdateRunningNumberBasedOnOrder(Supplier supplier, WpOrder order)
        {
            _orderFetching.UpdateRunningNumberBasedOnOrder(supplier, order);
        }

        /// <summary>
        /// Saves an order created offline, matched by Reference within the collection named by
        /// orderDatabaseKey. A new order is annotated and stored. An existing one is overwritten
        /// only in the cases checked below.
        /// </summary>
        public void InsertOfflineOrder(Supplier supplier, WpOrder order, string orderDatabaseKey, bool isExistingOrderUpdateEnabled = false, CartParameter cartParameter = null)
        {
            if (order.IsPendingOrder)
            {
                // A pending order takes the reference from the cart when one is supplied, so
                // repeated submits of the same cart find the same stored record.
                order.Reference = cartParameter?.PendingOrderReference ?? order.Reference;
            }

            var q2 = LiteDbQueryBuilder.NewQuery();
            q2.Equals(nameof(WpOrder.Reference), order.Reference);
            WpOrder existingOrder = _database.GetOne<WpOrder>(supplier.Subdomain, orderDatabaseKey, q2.ToQuery());
            if (existingOrder == null)
            {
                // Offline information is annotated before the general Annotate call; both run only
                // for orders not yet stored.
                _orderIntegrity.AnnotateOfflineOrderInformation(supplier, order, orderDatabaseKey);
                _orderIntegrity.Annotate(order);

                // Drafts go to the main order collection through the keyless upsert, matching
                // where GetOfflineOrders reads them.
                if (order.IsDraftOrder)
                {
                    _database.Upsert(supplier.Subdomain, order);
                    return;
                }

                _database.Insert(supplier.Subdomain, orderDatabaseKey, order);
                return;
            }

            // An existing record is replaced when it awaits payment approval ("payment-to-appro")
            // or when the caller sets isExistingOrderUpdateEnabled; otherwise the call leaves it
            // unchanged.
            if (existingOrder?.StatusSlug == "payment-to-appro" || (existingOrder != null && isExistingOrderUpdateEnabled))
            {
                _database.Upsert(supplier.Subdomain, orderDatabaseKey, order);
            }

            // Reached only when a record with this reference already existed, since the new-order
            // path returns earlier; the message goes out for pending orders that came with a cart
            // reference.
            if (order.IsPendingOrder && cartParameter?.PendingOrderReference != null)
            {
                MessagingCenter.Send<object, WpOrder>(this, "PendingOrderCreated", order);
            }
        }

        /// <summary>
        /// Overwrites an offline order only if one is found with the same Reference and a matching
        /// PaymentId, InvoiceId, CreditNoteId or DocumentNumber. It never inserts, so an unknown
        /// order is dropped silently.
        /// </summary>
        public void UpdateOfflineOrder(Supplier supplier, WpOrder order, string orderDatabaseKey)
        {
            var q2 = LiteDbQueryBuilder.NewQuery();
            q2.Equals(nameof(WpOrder.Reference), order.Reference);
            q2.Or(LiteDbQueryBuilder.NewQuery().Equals(nameof(WpOrder.PaymentId), order.PaymentId).ToQuery(),
                LiteDbQueryBuilder.NewQuery().Equals(nameof(WpOrder.InvoiceId), order.InvoiceId).ToQuery(),
                LiteDbQueryBuilder.NewQuery().Equals(nameof(WpOrder.CreditNoteId), order.CreditNoteId).ToQuery(),
                LiteDbQueryBuilder.NewQuery().Equals(nameof(WpOrder.DocumentNumber), order.DocumentNumber).ToQuery());

            WpOrder existingOrder = _database.GetOne<WpOrder>(supplier.Subdomain, orderDatabaseKey, q2.ToQuery());
            if (existingOrder != null)
            {
                _database.Upsert(supplier.Subdomain, orderDatabaseKey, order);
            }
        }

        /// <summary>
        /// Deletes by Reference from the named offline collection; DeleteOrder below does the same
        /// in the main collection.
        /// </summary>
        public void RemoveOfflineOrder(Supplier supplier, string orderDatabaseKey, string reference)
        {
            var query = LiteDbQueryBuilder.NewQuery().Equals(nameof(WpOrder.Reference), reference);
            _database.Delete<WpOrder>(supplier.Subdomain, orderDatabaseKey, query.ToQuery());
        }

        public void DeleteOrder(Supplier supplier, string reference)
        {
            var query = LiteDbQueryBuilder.NewQuery().Equals(nameof(WpOrder.Reference), reference);
            _database.Delete<WpOrder>(supplier.Subdomain, query.ToQuery());
        }

        /// <summary>
        /// Loads the stored copy by Reference and marks that copy as failed with the error text,
        /// leaving the passed order object unchanged. Nothing happens when no stored copy exists.
        /// </summary>
        public void MarkPendingOfflineOrderAsFailed(Supplier supplier, string orderDatabaseKey, WpOrder order, string errorMessage)
        {
            var q2 = LiteDbQueryBuilder.NewQuery();
            q2.Equals(nameof(WpOrder.Reference), order.Reference);

            WpOrder orderItem = _database.GetOne<WpOrder>(supplier.Subdomain, orderDatabaseKey, q2.ToQuery());
            if (orderItem != null)
            {
                orderItem.IsSubmissionFailed = true;
                orderItem.SubmissionErrorMessage = errorMessage;

                _database.Upsert(supplier.Subdomain, orderDatabaseKey, orderItem);
            }
        }

        /// <summary>
        /// Fetches up to 10 of the user's latest payment-related documents, matched by the user's
        /// created-by email, and publishes their numbers to the fetching manager.
        /// </summary>
        private async Task<IList<WpOrder>> FetchLatestPaymentOrdersBasedOnCreatedByAndStatusesAsync(Supplier supplier, WpUser user)
        {
            var latestPaymentOrders = await _fetch.GetOrdersBasedOnCreatedByFromCachedApiV4Async(supplier, WpUser.GetCreatedByEmailString(user), WpOrderStatuses.PaymentRelatedStatusSlugs.ToList(), 10);
            if (!latestPaymentOrders.IsNullOrEmpty())
            {
                // The temporary receipt number wins when present, otherwise DocumentNumber is used
                // even if it is empty.
                var paymentDocumentNumbers = latestPaymentOrders.Select(o => !string.IsNullOrEmpty(o.TemporaryReceiptNumber) ? o.TemporaryReceiptNumber : o.DocumentNumber).ToList();
                _orderFetching.SetPaymentDocumentNumbers(supplier, paymentDocumentNumbers);
            }
            return latestPaymentOrders;
        }

        private async Task<IList<WpOrder>> FetchLatestInvoiceOrdersBasedOnCreatedByAndStatusesAsync(Supplier supplier, WpUser user)
        {
            var latestInvoiceOrders = await _fetch.GetOrdersBasedOnCreatedByFromCachedApiV4Async(supplier, WpUser.GetCreatedByEmailString(user), WpOrderStatuses.InvoiceRelatedStatusSlugs.ToList(), 10);
            if (!latestInvoiceOrders.IsNullOrEmpty())
            {
                // The fallback order is temporary receipt number, then DocumentNumber, then
                // InvoiceId. Example: an invoice with no temporary or document number but
                // InvoiceId "A-7" contributes "A-7".
                var invoiceDocumentNumbers = latestInvoiceOrders.Select(o => !string.IsNullOrEmpty(o.TemporaryReceiptNumber) ? o.TemporaryReceiptNumber : !string.IsNullOrEmpty(o.DocumentNumber) ? o.DocumentNumber : o.InvoiceId).ToList();
                _orderFetching.SetInvoiceDocumentNumbers(supplier, invoiceDocumentNumbers);
            }
            return latestInvoiceOrders;
        }

        private async Task<IList<WpOrder>> FetchLatestCreditNoteOrdersBasedOnCreatedByAndStatusesAsync(Supplier supplier, WpUser user)
        {
            var latestCreditNoteOrders = await _fetch.GetOrdersBasedOnCreatedByFromCachedApiV4Async(supplier, WpUser.GetCreatedByEmailString(user), WpOrderStatuses.CreditNoteRelatedStatusSlugs.ToList(), 10);
            if (!latestCreditNoteOrders.IsNullOrEmpty())
            {
                // Uses the same three-step fallback as invoices, ending at InvoiceId.
                var creditNoteDocumentNumbers = latestCreditNoteOrders.Select(o => !string.IsNullOrEmpty(o.TemporaryReceiptNumber) ? o.TemporaryReceiptNumber : !string.IsNullOrEmpty(o.DocumentNumber) ? o.DocumentNumber : o.InvoiceId).ToList();
                _orderFetching.SetCreditNoteDocumentNumbers(supplier, creditNoteDocumentNumbers);
            }
            return latestCreditNoteOrders;
        }

        private async Task<IList<WpOrder>> FetchLatestSalesOrdersBasedOnCreatedByAndStatusesAsync(Supplier supplier, WpUser user)
        {
            var latestSalesOrders = await _fetch.GetOrdersBasedOnCreatedByFromCachedApiV4Async(supplier, WpUser.GetCreatedByEmailString(user), WpOrderStatuses.SalesOrderStatusSlugs.ToList(), 10);
            if (!latestSalesOrders.IsNullOrEmpty())
            {
                // Same fallback chain, ending at SalesOrderId.
                var salesOrderDocumentNumbers = latestSalesOrders.Select(o => !string.IsNullOrEmpty(o.TemporaryReceiptNumber) ? o.TemporaryReceiptNumber : !string.IsNullOrEmpty(o.DocumentNumber) ? o.DocumentNumber : o.SalesOrderId).ToList();
                _orderFetching.SetSalesOrderDocumentNumbers(supplier, salesOrderDocumentNumbers);
            }
            return latestSalesOrders;
        }

        /// <summary>
        /// Convenience overload that asks for every payment-related document type listed in
        /// ConstantValues.
        /// </summary>
        public async Task FetchAndCacheLatestPaymentRelatedOrdersAsync(Supplier supplier, WpUser user)
        {
            await FetchAndCacheLatestPaymentRelatedOrdersAsync(supplier, user, ConstantValues.AllPaymentRelatedDocumentTypes);
        }

        /// <summary>
        /// Fetches trip-related orders for a document number and caches them. It returns null, not
        /// an empty list, when the server has none, so callers must check for null.
        /// </summary>
        public async Task<IList<WpOrder>> FetchAndCacheOrdersBasedOnDocumentNumberFromCachedApiV4Async(Supplier currentSupplier, string documentNumber)
        {
            IList<WpOrder> orders = await _fetch.GetTripRelatedOrdersBasedOnDocumentNumberFromCachedApiV4Async(currentSupplier, documentNumber);
            if (!orders.Any())
            {
                return null;
            }

            UpsertOrders(currentSupplier, orders);

            return orders;
        }

        /// <summary>
        /// Refreshes the recent documents of the requested types for one user. Selected types are
        /// fetched in parallel, collected into one list, cached in a single bulk write, and the
        /// manager is then told the latest documents were fetched.
        /// </summary>
        public async Task<bool> FetchAndCacheLatestPaymentRelatedOrdersAsync(Supplier supplier, WpUser user, PaymentRelatedDocumentType[] documentTypes)
        {
            try
            {
                if (documentTypes == null)
                {
                    // A null type list becomes empty: no fetch task starts, but the empty upsert
                    // and the fetched flag still follow.
                    documentTypes = new PaymentRelatedDocumentType[] { };
                }

                var documents = new List<WpOrder>();
                var tasks = new List<Task>();
                var documentsInsertionLock = new object();

                var fetchPaymentDocuments = documentTypes.Contains(PaymentRelatedDocumentType.Payment);
                var fetchInvoiceDocuments = documentTypes.Contains(PaymentRelatedDocumentType.Invoice);
                var fetchCreditNoteDocuments = documentTypes.Contains(PaymentRelatedDocumentType.CreditNote);
                var fetchSalesOrderDocuments = documentTypes.Contains(PaymentRelatedDocumentType.SalesOrder);
                var shouldDelayUploadDocuments = _settings.CloudSettings.SettingsCart?.EnableDelayedUploadDocuments ?? false;

                // With cloud version 2 and delayed document upload enabled, only document numbers
                // are fetched and no documents are cached.
                if (_settings.IsCloudVersion2(_settings.CloudSettings) && shouldDelayUploadDocuments)
                {
                    await FetchAndCacheLatestDocumentNumbersAsync(supplier, user, documentTypes);
                    return true;
                }

                // Each selected type runs on the thread pool; the four blocks differ only in the
                // fetch helper they call.
                if (fetchPaymentDocuments)
                {
                    tasks.Add(Task.Run(async () =>
                    {
                        var latestPaymentOrders = await FetchLatestPaymentOrdersBasedOnCreatedByAndStatusesAsync(supplier, user);
                        if (!latestPaymentOrders.IsNullOrEmpty())
                        {
                            // The tasks can finish at the same moment and List<T> is not
                            // thread-safe, so additions to the shared list are serialised on this
                            // lock.
                            lock (documentsInsertionLock)
                            {
                                documents.AddRange(latestPaymentOrders);
                            }
                        }
                    }));
                }

                if (fetchInvoiceDocuments)
                {
                    tasks.Add(Task.Run(async () =>
                    {
                        var latestInvoiceOrders = await FetchLatestInvoiceOrdersBasedOnCreatedByAndStatusesAsync(supplier, user);
                        if (!latestInvoiceOrders.IsNullOrEmpty())
                        {
                            lock (documentsInsertionLock)
                            {
                                documents.AddRange(latestInvoiceOrders);
                            }
                        }
                    }));
                }

                if (fetchCreditNoteDocuments)
                {
                    tasks.Add(Task.Run(async () =>
                    {
                        var latestCreditNoteOrders = await FetchLatestCreditNoteOrdersBasedOnCreatedByAndStatusesAsync(supplier, user);
                        if (!latestCreditNoteOrders.IsNullOrEmpty())
                        {
                            lock (documentsInsertionLock)
                            {
                                documents.AddRange(latestCreditNoteOrders);
                            }
                        }
                    }));
                }

                if (fetchSalesOrderDocuments)
                {
                    tasks.Add(Task.Run(async () =>
                    {
                        var latestSalesOrders = await FetchLatestSalesOrdersBasedOnCreatedByAndStatusesAsync(supplier, user);
                        if (!latestSalesOrders.IsNullOrEmpty())
                        {
                            lock (documentsInsertionLock)
                            {
                                documents.AddRange(latestSalesOrders);
                            }
                        }
                    }));
                }

                // Blocks until every fetch ends, so UpsertOrders sees the complete list. A failed
                // task makes WaitAll throw before the upsert and before the flag is set.
                Task.WaitAll(tasks.ToArray());
                UpsertOrders(supplier, documents);

                // Reached only when all fetches and the upsert succeeded.
                _orderFetching.SetIsLatestPaymentOrderFetched(supplier, isLatestPaymentOrderFetched: true);
            }
            catch (Exception e) when (e.IsWebException())
            {
                // Only exceptions that IsWebException accepts are caught here; others propagate to
                // the caller. The method returns true whether or not this handler ran.
                PrintingService.PrintDebugInfo(e);
            }

            return true;
        }

        /// <summary>
        /// Works only with cloud version 2 and delayed upload enabled. It reads the user's last
        /// document numbers from the server and passes them to the fetching manager per document
        /// type; in every other configuration it does nothing and returns true.
        /// </summary>
        public async Task<bool> FetchAndCacheLatestDocumentNumbersAsync(Supplier supplier, WpUser user, PaymentRelatedDocumentType[] documentTypes)
        {
            try
            {
                var shouldDelayUploadDocuments = _settings.CloudSettings.SettingsCart?.EnableDelayedUploadDocuments ?? false;
                var isCloudVersion2 = _settings.IsCloudVersion2(_settings.CloudSettings);
                if (documentTypes == null)
                {
                    documentTypes = new PaymentRelatedDocumentType[] { };
                }

                if (isCloudVersion2 && shouldDelayUploadDocuments)
                {
                    var userDetail = await _fetch.GetUserAsync(supplier, user.Email, isCloudVersion2, true);
                    var documentNumbers = userDetail.LastDocumentNumbers;

                    foreach (var documentType in documentTypes)
                    {
                        // Types with no slug map to an empty string and are skipped.
                        var documentTypeSlug = ToDocumentTypeSlug(documentType);

                        if (!string.IsNullOrEmpty(documentTypeSlug))
                        {
                            DocumentNumberModel documentNumberModel = null;
                            // Picks the first entry whose DocumentType equals the slug; the check
                            // at the top of the loop stops scanning once one is found.
                            foreach (var documentNumber in documentNumbers)
                            {
                                if (documentNumberModel != null)
                                {
                                    break;
                                }

                                var docType = documentNumber.DocumentType;
                                if (!string.IsNullOrEmpty(docType) && docType.Equals(documentTypeSlug))
                                {
                                    documentNumberModel = documentNumber;
                                }
                            }

                            if (documentNumberModel != null)
                            {
                                var documentList = documentNumberModel.DocumentList;
                                if (!documentList.IsNullOrEmpty())
                                {
                                    // Entries with an empty DocumentNumber are dropped before the
                                    // list is stored under the slug. A type with no matching
                                    // entry, or an empty list, leaves the manager's numbers for
                                    // that type as they were.
                                    var paymentDocumentNumbers = documentList.Where(i => !string.IsNullOrEmpty(i.DocumentNumber)).Select(i => i.DocumentNumber)?.ToList() ?? new List<string>();

                                    _orderFetching.SetDocumentNumbers(supplier, paymentDocumentNumbers, documentTypeSlug);
                                }
                            }
                        }
                    }

                    // Set once after all types are processed, even if none of them had numbers.
                    _orderFetching.SetIsLatestPaymentOrderFetched(supplier, isLatestPaymentOrderFetched: true);
                }
            }
            catch (Exception e) when (e.IsWebException())
            {
                PrintingService.PrintDebugInfo(e);
            }

            return true;
        }

        /// <summary>
        /// Maps a document type to the slug used in the server's DocumentType field; any value not
        /// listed gives an empty string.
        /// </summary>
        private string ToDocumentTypeSlug(PaymentRelatedDocumentType paymentRelatedDocumentType)
        {
            switch (paymentRelatedDocumentType)
            {
                case PaymentRelatedDocumentType.SalesOrder:
                    return "sales_order";
                case PaymentRelatedDocumentType.Payment:
                    return "payment";
                case PaymentRelatedDocumentType.Invoice:
                    return "invoice";
                case PaymentRelatedDocumentType.CreditNote:
                    return "credit_note";
            }

            return string.Empty;
        }

        /// <summary>
        /// Full cached fetch first, then a delta fetch. The order matters because the delta reads
        /// the newest UpdatedAt from the cache, which by then includes the first fetch.
        /// </summary>
        public async Task FetchAndCacheRepresentativeOrders(Supplier supplier, int representativeId)
        {
            await FetchAndCacheRepresentativeOrdersFromCachedApiAsync(supplier, representativeId);
            await FetchAndCacheDeltaRepresentativeOrdersAsync(supplier, isPaymentRelatedOrders: false, representativeId);
        }

        public async Task FetchAndCacheRepresentativePaymentOrders(Supplier supplier, int representativeId)
        {
            await FetchAndCacheRepresentativePaymentOrdersFromCachedApiAsync(supplier, representativeId);
            await FetchAndCacheDeltaRepresentativeOrdersAsync(supplier, isPaymentRelatedOrders: true, representativeId);
        }

        private async Task FetchAndCacheRepresentativeOrdersFromCachedApiAsync(Supplier supplier, int representativeId)
        {
            var freshOrders = await _fetch.GetRepresentativeOrdersFromCachedApiV4Async(supplier, representativeId);
            // A response of exactly one null entry is treated as nothing to store, and the method
            // returns without writing.
            if (!freshOrders.IsNullOrEmpty() && freshOrders.Count() == 1 && freshOrders.First() == null)
            {
                return;
            }

            UpsertOrders(supplier, freshOrders);
        }

        /// <summary>
        /// Fetches one page of a representative's orders bounded by a created-at maximum, caches it
        /// and returns the same list.
        /// </summary>
        public async Task<IList<WpOrder>> FetchAndCacheRepresentativeOrdersBeforeDateFromCachedApiV4CreatedAtMaxAsync(Supplier supplier, DateTime date, int representativeId, IList<string> statuses, int limit)
        {
            IList<WpOrder> customers = await _fetch.GetRepresentativeOrdersBeforeDateFromCachedApiV4CreatedAtMaxAsync(supplier, date, representativeId, statuses, limit);
            UpsertOrders(supplier, customers);

            return customers;
        }

        public async Task<IList<WpOrder>> FetchAndCacheCustomerOrdersBeforeDateFromCachedApiV4CreatedAtMaxAsync(Supplier supplier, DateTime date, int representativeId, IList<string> statuses, int limit)
        {
            IList<WpOrder> customers = await _fetch.GetRepresentativeOrdersBeforeDateFromCachedApiV4CreatedAtMaxAsync(supplier, date, representativeId, statuses, limit);
            UpsertOrders(supplier, customers);

            return customers;
        }

        public async Task<IList<WpOrder>> FetchAndCacheRepresentativeOrdersBeforeDateFromCachedApiV4CreatedAtMinAsync(Supplier supplier, DateTime date, int representativeId, IList<string> statuses, int limit)
        {
            IList<WpOrder> customers = await _fetch.GetRepresentativeOrdersBeforeDateFromCachedApiV4CreatedAtMinAsync(supplier, date, representativeId, statuses, limit);
            UpsertOrders(supplier, customers);

            return customers;
        }

        public async Task<IList<WpOrder>> FetchAndCacheCustomerOrdersBeforeDateFromCachedApiV4Async(Supplier supplier, DateTime date, int customerId, IList<string> statuses, int limit)
        {
            IList<WpOrder> customers = await _fetch.GetCustomerOrdersStartingBeforeDateFromCachedApiV4Async(supplier, date, customerId, statuses, limit);
            UpsertOrders(supplier, customers);

            return customers;
        }

        public async Task<IList<WpOrder>> FetchAndCacheRepresentativeOrdersBasedOnOrderIdFromCachedApiV4Async(Supplier supplier, int representativeId, IList<string> statuses, string orderId)
        {
            IList<WpOrder> customers = await _fetch.GetRepresentativeOrdersBasedOnOrderIdFromCachedApiV4Async(supplier, representativeId, statuses, orderId);
            UpsertOrders(supplier, customers);

            return customers;
        }

        public async Task<IList<WpOrder>> FetchAndCacheRepresentativeOrdersBasedOnDocumentNumberFromCachedApiV4Async(Supplier supplier, int representativeId, IList<string> statuses, string documentNumber)
        {
            IList<WpOrder> customers = await _fetch.GetRepresentativeOrdersBasedOnDocumentNumberFromCachedApiV4Async(supplier, representativeId, statuses, documentNumber);
            UpsertOrders(supplier, customers);

            return customers;
        }

        public async Task<IList<WpOrder>> FetchAndCacheCustomerOrderBasedOnOrderIdFromCachedApiV4Async(Supplier supplier, int customerId, IList<string> statuses, string orderId)
        {
            IList<WpOrder> customers = await _fetch.GetCustomerOrderBasedOnOrderIdFromCachedApiV4Async(supplier, customerId, statuses, orderId);
            UpsertOrders(supplier, customers);

            return customers;
        }

        public async Task<IList<WpOrder>> FetchAndCacheCustomerOrderBasedOnDocumentNumberFromCachedApiV4Async(Supplier supplier, int customerId, IList<string> statuses, string documentNumber)
        {
            IList<WpOrder> customers = await _fetch.GetCustomerOrderBasedOnDocumentNumberFromCachedApiV4Async(supplier, customerId, statuses, documentNumber);
            UpsertOrders(supplier, customers);

            return customers;
        }

        /// <summary>
        /// Fetches a representative's outstanding invoice-related documents and caches them; each
        /// FetchAndCache method from here on follows the same fetch, UpsertOrders, return pattern
        /// with different fetch calls.
        /// </summary>
        public async Task<IList<WpOrder>> FetchAndCacheRepresentativeOutstandingInvoicesFromCachedApiV4Async(Supplier supplier, int representativeId)
        {
            IList<WpOrder> customers = await _fetch.GetRepresentativeOutstandingDocumentsFromCachedApiV4Async(supplier, representativeId, WpOrderStatuses.InvoiceRelatedStatusSlugs);
            UpsertOrders(supplier, customers);

            return customers;
        }

        public async Task<IList<WpOrder>> FetchAndCacheRepresentativeUnappliedCreditNotesFromCachedApiV4Async(Supplier supplier, int representativeId)
        {
            IList<WpOrder> customers = await _fetch.GetRepresentativeUnappliedDocumentsFromCachedApiV4Async(supplier, representativeId, WpOrderStatuses.CreditNoteRelatedStatusSlugs);
            UpsertOrders(supplier, customers);

            return customers;
        }

        /// <summary>
        /// Refreshes a customer's outstanding invoices, including cached ones the server no longer
        /// lists as outstanding, so their new state replaces the stale cached copy.
        /// </summary>
        public async Task<IList<WpOrder>> FetchAndCacheCustomerOutstandingInvoicesFromCachedApiV4Async(Supplier supplier, int customerId)
        {
            IList<WpOrder> fetchedData = await _fetch.GetCustomerOutstandingDocumentsFromCachedApiV4Async(supplier, customerId, WpOrderStatuses.InvoiceRelatedStatusSlugs);

            // Cached invoices for this customer that still show an outstanding balance; some may
            // have been paid since they were cached.
            var offlineInvoices = GetInvoiceOrders(supplier).Where(x => x.UserId == customerId && x.Outstanding > 0).ToList();
            var offlineInvoiceIds = offlineInvoices.Select(i => i.Id).ToList();
            // Fetches those invoices by id to get their current state, such as a zero outstanding
            // balance.
            var paidOfflineInvoices = await _fetch.GetOrdersAsync(supplier, offlineInvoiceIds);
            // Example: server outstanding ids 1 and 2, cached outstanding ids 2 and 3. Ids 2 and 3
            // are refetched, only 3 is added because 2 is already present, and 1, 2 and 3 are
            // upserted.
            var allOutstandingInvoices = fetchedData.Concat(paidOfflineInvoices.Where(d => !fetchedData.Any(fd => fd.Id == d.Id))).ToList();

            UpsertOrders(supplier, allOutstandingInvoices);

            // The return value holds only the server's outstanding list, not the refreshed cached
            // invoices.
            return fetchedData;
        }

        public async Task<IList<WpOrder>> FetchAndCacheCustomerUnappliedCreditNotesFromCachedApiV4Async(Supplier supplier, int customerId)
        {
            IList<WpOrder> customers = await _fetch.GetCustomerUnappliedDocumentsFromCachedApiV4Async(supplier, customerId, WpOrderStatuses.CreditNoteRelatedStatusSlugs);
            UpsertOrders(supplier, customers);

            return customers;
        }

        public async Task<IList<WpOrder>> FetchAndCacheCustomerUnappliedPaymentOrdersFromCachedApiV4Async(Supplier supplier, int customerId)
        {
            IList<WpOrder> customers = await _fetch.GetCustomerUnappliedDocumentsFromCachedApiV4Async(supplier, customerId, WpOrderStatuses.UnappliedPaymentStatusSlugs);
            UpsertOrders(supplier, customers);

            return customers;
        }

        /// <summary>
        /// Proforma invoices are requested with two fixed slugs, covering both open and cancelled
        /// ones.
        /// </summary>
        public async Task<IList<WpOrder>> FetchAndCacheCustomerProformaInvoicesFromCachedApiV4Async(Supplier supplier, int customerId, int limit)
        {
            IList<WpOrder> proformaInvoices = await _fetch.GetCustomerProformaInvoicesFromCachedApiV4Async(
                supplier,
                customerId,
                limit,
                new List<string>() { "proforma-invoice", "proforma-invoice-cancelled" });

            UpsertOrders(supplier, proformaInvoices);

            return proformaInvoices;
        }

        /// <summary>
        /// Fetches the customer's payments awaiting approval, the same "payment-to-appro" slug that
        /// InsertOfflineOrder treats as overwritable.
        /// </summary>
        public async Task<IList<WpOrder>> FetchAndCacheCustomerPendingApprovalPaymentsFromCachedApiV4Async(Supplier supplier, int customerId, int limit)
        {
            IList<WpOrder> paymentApprovals = await _fetch.GetCustomerPendingApprovalPaymentDocumentsFromCachedApiV4Async(
                supplier,
                customerId,
                limit,
                new List<string>() { "payment-to-appro" });

            UpsertOrders(supplier, paymentApprovals);

            return paymentApprovals;
        }

        /// <summary>
        /// Caches a customer's orders created in a date range and then sends OrderCacheUpdated; the
        /// next method does the same without sending the message.
        /// </summary>
        public async Task<IList<WpOrder>> FetchAndCacheCustomerOrdersByDateFromCachedApiV4Async(Supplier supplier, int customerId, DateTime createdAtStartDate, DateTime createdAtEndDate)
        {
            IList<WpOrder> orders = await _fetch.GetCustomerOrdersBasedOnDateFromCachedApiV4Async(
                supplier,
                customerId,
                statuses: null,
                createdAtMin: createdAtStartDate,
                createdAtMax: createdAtEndDate);

            UpsertOrders(supplier, orders);
            MessagingCenter.Send<object>(this, "OrderCacheUpdated");

            return orders;
        }

        public async Task<IList<WpOrder>> FetchAndCacheCustomerOrdersByDateFromCachedApiV4WithoutReloadingHistoryPageAsync(Supplier supplier, int customerId, DateTime createdAtStartDate, DateTime createdAtEndDate)
        {
            IList<WpOrder> orders = await _fetch.GetCustomerOrdersBasedOnDateFromCachedApiV4Async(
                supplier,
                customerId,
                statuses: null,
                createdAtMin: createdAtStartDate,
                createdAtMax: createdAtEndDate);

            UpsertOrders(supplier, orders);

            return orders;
        }

        public async Task<IList<WpOrder>> FetchAndCacheRepresentativeOrdersByDateFromCachedApiV4Async(Supplier supplier, int representativeId, DateTime createdAtStartDate, DateTime createdAtEndDate)
        {
            IList<WpOrder> orders = await _fetch.GetRepresentativeOrdersBasedOnDateFromCachedApiV4Async(
                supplier,
                representativeId,
                statuses: null,
                createdAtMin: createdAtStartDate,
                createdAtMax: createdAtEndDate);

            UpsertOrders(supplier, orders);
            MessagingCenter.Send<object>(this, "OrderCacheUpdated");

            return orders;
        }

        /// <summary>
        /// Pages through a representative's orders with UpdatedAt as a cursor instead of page
        /// numbers, caching and broadcasting each page as it arrives.
        /// </summary>
        public async Task<IList<WpOrder>> FetchAndCacheRepresentativeOrdersByDateFromCachedPaginationApiV4Async(Supplier supplier, int representativeId, DateTime createdAtStartDate, DateTime createdAtEndDate, DateTime updatedAtMin)
        {
            var fetchedData = new List<WpOrder>();

            // The configured page size; it is 0 when settings or the ordering section are missing.
            var documentFetchLimit = _settings?.CloudSettings?.Ordering?.DocumentPaginationLimit ?? 0;
            var documentApiFetchLimitMultiplier = 1;
            var documentApiFetchLimit = documentFetchLimit * documentApiFetchLimitMultiplier;
            var updatedAtOrderBy = "asc";
            var anyPaginationDataFetched = true;

            while (anyPaginationDataFetched)
            {
                // pageIndex stays 0 because each request starts from updatedAtMin, sorted
                // ascending, which moves forward after every page.
                IList<WpOrder> orders = await _fetch.GetRepresentativeOrdersBasedOnDateFromCachedApiV4PaginationAsync(
                    supplier,
                    representativeId,
                    pageIndex: 0,
                    pageSize: documentApiFetchLimit,
                    orderBy: updatedAtOrderBy,
                    updatedAtMin: updatedAtMin,
                    createdAtMin: createdAtStartDate,
                    createdAtMax: createdAtEndDate);

                // Stops without storing the page if the session's supplier was cleared or no
                // longer matches, so one supplier's orders are not written after a switch.
                if (_session.Supplier == null || !_session.Supplier.Subdomain.Contains(supplier.Subdomain))
                {
                    break;
                }

                if (!orders.Any())
                {
                    anyPaginationDataFetched = false;
                    break;
                }

                // Sets LastUpdateForPagination on each order; its maximum becomes the next cursor.
                _orderIntegrity.AnnotateLastUpdateForPagination(orders);

                // A page shorter than the requested limit is taken as the last one, so the loop
                // ends after this page is stored. With a limit of 0 this test never holds, and
                // only an empty page ends the loop.
                if (orders.Any() && orders.Count < documentApiFetchLimit)
                {
                    anyPaginationDataFetched = false;
                }

                // The new cursor is the newest LastUpdateForPagination on this page;
                // DefaultIfEmpty only covers an empty page, which cannot reach here.
                var maxLastUpdateForPagination = orders.Select(i => i.LastUpdateForPagination).DefaultIfEmpty(new DateTime(0)).Max();

                // If the cursor did not move, every record on the page shares the old timestamp
                // and the next request would return the same page. Example: page size 50 with all
                // 50 stamped at the old cursor makes the multiplier 2, so the next request asks
                // for 100; once the cursor moves, the size goes back to 50.
                if (maxLastUpdateForPagination.ToString().Contains(updatedAtMin.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    documentApiFetchLimitMultiplier++;
                    documentApiFetchLimit = documentFetchLimit * documentApiFetchLimitMultiplier;
                }
                else
                {
                    documentApiFetchLimitMultiplier = 1;
                    documentApiFetchLimit = documentFetchLimit * documentApiFetchLimitMultiplier;
                }

                // The next request starts from this page's newest timestamp.
                updatedAtMin = maxLastUpdateForPagination;

                UpsertOrders(supplier, orders);
                // Listeners receive each page as it is stored.
                MessagingCenter.Send<object, IList<WpOrder>>(this, "OrderCacheUpdated", orders);
            }

            return fetchedData;
        }

        public async Task<IList<WpOrder>> FetchAndCacheRepresentativeOrdersByDateAndStatusesFromCachedApiV4Async(Supplier supplier, int representativeId, IList<string> statuses, DateTime createdAtStartDate, DateTime createdAtEndDate)
        {
            IList<WpOrder> orders = await _fetch.GetRepresentativeOrdersBasedOnDateFromCachedApiV4Async(
                supplier,
                representativeId,
                statuses: statuses,
                createdAtMin: createdAtStartDate,
                createdAtMax: createdAtEndDate);

            UpsertOrders(supplier, orders);
            MessagingCenter.Send<object>(this, "OrderCacheUpdated");

            return orders;
        }

        /// <summary>
        /// Runs only when orderId is empty or parses as an integer; any other text returns an empty
        /// list without a request.
        /// </summary>
        public async Task<IList<WpOrder>> FetchAndCacheRepresentativeOrdersBasedOnFiltersFromCachedApiV4Async(Supplier supplier, int representativeId, IList<string> statuses, DateTime? startDate, DateTime? endDate, string orderId, string documentType)
        {
            if (int.TryParse(orderId, out int _) || string.IsNullOrEmpty(orderId))
            {
                IList<WpOrder> orders;
                // documentType is sent only when no statuses are given, so statuses take priority
                // over the document type.
                if (statuses?.Any() == true)
                {
                    orders = await _fetch.GetRepresentativeOrdersBasedOnFiltersFromCachedApiV4Async(
                      supplier,
                      representativeId,
                      statuses: statuses,
                      startDate: startDate,
                      endDate: endDate,
                      orderId: orderId,
                      documentType: null
                      );
                }
                else
                {
                    orders = await _fetch.GetRepresentativeOrdersBasedOnFiltersFromCachedApiV4Async(
                      supplier,
                      representativeId,
                      statuses: statuses,
                      startDate: startDate,
                      endDate: endDate,
                      orderId: orderId,
                      documentType: documentType
                      );
                }

                UpsertOrders(supplier, orders);

                return orders;
            }

            return new List<WpOrder>();
        }

        public async Task<IList<WpOrder>> FetchAndCacheCustomerOrderBasedOnFiltersFromCachedApiV4Async(Supplier supplier, int customerId, IList<string> statuses, DateTime? startDate, DateTime? endDate, string orderId)
        {
            if (int.TryParse(orderId, out int _) || string.IsNullOrEmpty(orderId))
            {
                IList<WpOrder> orders = await _fetch.GetCustomerOrderBasedOnFiltersFromCachedApiV4Async(supplier, customerId, statuses, startDate, endDate, orderId);

                UpsertOrders(supplier, orders);

                return orders;
            }

            return new List<WpOrder>();
        }

        private async Task FetchAndCacheDeltaRepresentativeOrdersAsync(Supplier supplier, bool isPaymentRelatedOrders, int representativeId)
        {
            // The delta starts after the newest UpdatedAt in the matching cache partition, or 1
            // Jan 2000 when that partition is empty, so an empty cache asks for everything.
            var maxUpdatedAt = GetOrders(supplier, isPaymentRelatedOrders).Select(order => order.UpdatedAt).DefaultIfEmpty(new DateTime(2000, 1, 1)).Max();
            var freshOrders = await _fetch.GetRepresentativeOrdersAsync(supplier, representativeId, maxUpdatedAt);
            UpsertOrders(supplier, freshOrders);
        }

        private async Task FetchAndCacheRepresentativePaymentOrdersFromCachedApiAsync(Supplier supplier, int representativeId)
        {
            var freshOrders = await _fetch.GetRepresentativePaymentOrdersFromCachedApiV4Async(supplier, representativeId);
            UpsertOrders(supplier, freshOrders);
        }

        public async Task FetchAndCacheUserOrdersAsync(Supplier supplier, int userId)
        {
            await FetchAndCacheUserOrdersFromCachedApiAsync(supplier, userId);
        }

        public async Task FetchAndCacheUserPaymentOrdersAsync(Supplier supplier, int userId)
        {
            await FetchAndCacheUserPaymentOrdersFromCachedApiAsync(supplier, userId);
        }
        
        /// <summary>
        /// Annotates the new orders, removes cached document records sharing their numbers, then
        /// lets the database replace existingOrders with newOrders in one bulk call.
        /// </summary>
        public void ReplaceBulkOrders(Supplier supplier, IList<WpOrder> existingOrders, IList<WpOrder> newOrders)
        {
            _orderIntegrity.Annotate(newOrders);

            DeleteMatchingPaymentRelatedDocumentsInCache(supplier, newOrders);
            _database.ReplaceBulk(supplier.Subdomain, existingOrders, newOrders);
        }

        public async Task FetchAndCacheUserOutstandingLoanInvoicesAsync(Supplier supplier, int userId)
        {
            // Loan invoices are refreshed as a whole set: the cached ones for this user are handed
            // over as the set to replace.
            var loanType = "loan-invoice";
            IList<WpOrder> existingData = GetOrders(supplier, includeStatusSlugs: new List<string>() { loanType }, userId: userId);
            // The server filter keeps only loan invoices whose Outstanding custom field, compared
            // as decimal(30, 2), is greater than 0.
            IList<WpOrder> fetchedData = await _fetch.GetUserOrdersAsync(
                supplier,
                userId,
                minimumUpdatedAt: null,
                status: loanType,
                customOrderFieldKey: "Outstanding",
                customOrderFieldValue: 0.ToString(),
                customOrderFieldCompare: ">",
                customOrderFieldType: "decimal(30, 2)");

            ReplaceBulkOrders(supplier, existingData, fetchedData);
        }

        private async Task FetchAndCacheUserOrdersFromCachedApiAsync(Supplier supplier, int userId)
        {
            IList<WpOrder> freshOrders = await _fetch.GetUserOrdersFromCachedApiV4Async(supplier, userId);
            UpsertOrders(supplier, freshOrders);
        }

        private async Task FetchAndCacheUserPaymentOrdersFromCachedApiAsync(Supplier supplier, int userId)
        {
            IList<WpOrder> freshOrders = await _fetch.GetUserPaymentOrdersFromCachedApiV4Async(supplier, userId);
            UpsertOrders(supplier, freshOrders);
        }

        public async Task<IList<WpOrder>> FetchAndCacheFulfilledOrdersAsync(Supplier supplier, int userId)
        {
            IList<WpOrder> freshOrders = await _fetch.GetFulfilledOrdersAsync(supplier, userId);
            UpsertOrders(supplier, freshOrders);
            return freshOrders;
        }

        private async Task FetchAndCacheDeltaUserOrdersAsync(Supplier supplier, bool isPaymentRelatedOrders, int userId)
        {
            // Same delta rule as the representative version, but the fetch is by user id.
            var maxUpdatedAt = GetOrders(supplier, isPaymentRelatedOrders).Select(order => order.UpdatedAt).DefaultIfEmpty(new DateTime(2000, 1, 1)).Max();
            var freshOrders = await _fetch.GetUserOrdersAsync(supplier, userId, maxUpdatedAt, null);
            UpsertOrders(supplier, freshOrders);
        }

        /// <summary>
        /// Checks whether a visit to this visitee on this scheduled date already produced an order,
        /// using the id TakenOrder derives from the two values.
        /// </summary>
        public bool HasTakenOrder(Supplier supplier, DateTime scheduledDate, int visiteeId)
        {
            var collection = _database.GetProjectCollection<TakenOrder>(supplier.Subdomain);

            var id = TakenOrder.GenerateUniqueId(scheduledDate, visiteeId);
            var existingTakenOrder = collection.FindOne(takenOrder => takenOrder.Id == id);

            // True only when a record exists and its OrderId is positive; a missing record gives
            // null, which does not compare greater than 0.
            return existingTakenOrder?.OrderId > 0;
        }

        public void Upsert(Supplier supplier, TakenOrder takenOrder)
        {
            _database.Upsert(supplier.Subdomain, takenOrder);
        }

        /// <summary>
        /// Returns a debtor's price history, refreshing it from the server through the cooldown
        /// service; the cache is read first so something can be returned when no fetch result comes
        /// back.
        /// </summary>
        public async Task<IList<WpPriceHistoryItem>> FetchAndCachePriceHistoryAsync(Supplier supplier, string debtorCode = null, DateTime? startDate = null, DateTime? endDate = null, bool isForced = false)
        {
            var currentData = GetPriceHistory(supplier, debtorCode);
            // The cooldown key includes the debtor code, so each debtor is throttled on its own;
            // 30 and isForced go to the cooldown service along with the fetch delegate.
            var newData = await _cooldown.Run(supplier, $"price_history_{debtorCode}", async () =>
            {
                IList<WpPriceHistoryItem> list;
                if (endDate != null)
                {
                    // A missing start date becomes DateTime.MinValue, asking for history from the
                    // earliest possible date; the end date is sent only when given.
                    list = await _fetch.GetPriceHistoryAsync(supplier, debtorCode, startDate ?? DateTime.MinValue, (DateTime)endDate);
                }
                else
                {
                    list = await _fetch.GetPriceHistoryAsync(supplier, debtorCode, startDate ?? DateTime.MinValue);
                }

                _orderIntegrity.Annotate(list);
                _database.ReplaceBulk(supplier.Subdomain, currentData, list);

                return list;
            }, 30, isForced);

            // A null or empty result, as when the cooldown does not run the fetch, falls back to
            // the cached list.
            return newData.IsNullOrEmpty() ? currentData : newData;
        }

        /// <summary>
        /// Filters cached price history by debtor and product SKU; either filter is skipped when
        /// empty.
        /// </summary>
        public IList<WpPriceHistoryItem> GetPriceHistory(Supplier supplier, string debtorCode, string productSku = null)
        {
            // The SKU is trimmed, and null becomes empty, so a whitespace-only SKU adds no
            // condition.
            productSku = (productSku ?? "").Trim();
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            if (!string.IsNullOrEmpty(debtorCode))
            {
                queryBuilder.Equals(nameof(WpPriceHistoryItem.DebtorCode), debtorCode);
            }

            if (!string.IsNullOrEmpty(productSku))
            {
                queryBuilder.Equals(nameof(WpPriceHistoryItem.LineItemProductSku), productSku).ToQuery();
            }

            return _database.Get<WpPriceHistoryItem>(supplier.Subdomain, queryBuilder.ToQuery());
        }

        /// <summary>
        /// Finds one cached record whose CreditNoteId or DocumentNumber equals the number,
        /// returning the first match or null.
        /// </summary>
        public WpOrder GetCreditNoteOrder(Supplier supplier, string documentNumber)
        {
            var qb = LiteDbQueryBuilder.NewQuery();
            qb.Or(LiteDbQueryBuilder.NewQuery().Equals(nameof(WpOrder.CreditNoteId), documentNumber).ToQuery(),
                LiteDbQueryBuilder.NewQuery().Equals(nameof(WpOrder.DocumentNumber), documentNumber).ToQuery());

            return _database.GetOne<WpOrder>(supplier.Subdomain, qb.ToQuery());
        }

        /// <summary>
        /// Lists a customer's credit notes that still have an unapplied amount and that the current
        /// user may see. customer must not be null, since its Id is read directly.
        /// </summary>
        public IList<WpOrder> GetVisibleCreditNotes(Supplier supplier, WpUser currentUser, WpUser customer, bool isRep)
        {
            // The allowed statuses come from payment settings, not from WpOrderStatuses.
            var procedureStatuses = _settings.CloudSettings.SettingsPayment.GetCreditNotesThatCanBeKnockedOffStatuses();

            return GetOrders(supplier, includeStatusSlugs: procedureStatuses, userId: customer.Id)
                .Where(o => o.UnappliedAmount > 0 && IsVisibleToCurrentUser(order: o, user: currentUser, isRep: isRep))
                .ToList();
        }

        public WpOrder GetInvoiceOrder(Supplier supplier, string documentNumber)
        {
            var qb = LiteDbQueryBuilder.NewQuery();
            qb.Equals(nameof(WpOrder.InvoiceId), documentNumber);

            return _database.GetOne<WpOrder>(supplier.Subdomain, qb.ToQuery());
        }

        /// <summary>
        /// Lists invoices with an outstanding balance that the current user may see; a null
        /// customer adds no user filter, so invoices of all customers are considered.
        /// </summary>
        public IList<WpOrder> GetVisibleInvoices(Supplier supplier, WpUser currentUser, WpUser customer, bool isRep)
        {
            int? userId = customer?.Id;
            var procedureStatuses = _settings.CloudSettings.SettingsPayment.GetInvoiceStatusesThatCanBeKnockedOffStatuses();
            return GetOrders(supplier, includeStatusSlugs: procedureStatuses, userId: userId)
                .Where(o => o.Outstanding > 0 && IsVisibleToCurrentUser(order: o, user: currentUser, isRep: isRep))
                .ToList();
        }

        public IList<WpOrder> GetVisibleProformaInvoices(Supplier supplier, WpUser currentUser, WpUser customer, bool isRep)
        {
            int? userId = customer?.Id;
            var procedureStatuses = new List<string>() { "proforma-invoice" };
            return GetOrders(supplier, includeStatusSlugs: procedureStatuses, userId: userId)
                .Where(o => o.Outstanding > 0 && IsVisibleToCurrentUser(order: o, user: currentUser, isRep: isRep))
                .ToList();
        }

        /// <summary>
        /// Returns every cached payment awaiting approval for the customer; no amount or visibility
        /// filter applies, so currentUser and isRep have no effect here.
        /// </summary>
        public IList<WpOrder> GetPendingPaymentApprovals(Supplier supplier, WpUser currentUser, WpUser customer, bool isRep)
        {
            int? userId = customer?.Id;
            var procedureStatuses = new List<string>() { "payment-to-appro" };
            return GetOrders(supplier, includeStatusSlugs: procedureStatuses, userId: userId).ToList();
        }

        /// <summary>
        /// Unapplied payments are filtered by a positive UnappliedAmount and by visibility, like
        /// the credit notes.
        /// </summary>
        public IList<WpOrder> GetVisibleUnappliedPayments(Supplier supplier, WpUser currentUser, WpUser customer, bool isRep)
        {
            int? userId = customer?.Id;
            var procedureStatuses = WpOrderStatuses.UnappliedPaymentStatusSlugs;
            return GetOrders(supplier, includeStatusSlugs: procedureStatuses, userId: userId)
                .Where(order => order.UnappliedAmount > 0 && IsVisibleToCurrentUser(order: order, user: currentUser, isRep: isRep))
                .ToList();
        }

        /// <summary>
        /// Matches a number against any of five number fields and returns the first cached record
        /// found, or null.
        /// </summary>
        public WpOrder GetOrderBasedOnDocumentNumber(Supplier supplier, string documentNumber)
        {
            var qb = LiteDbQueryBuilder.NewQuery();
            qb.Or(LiteDbQueryBuilder.NewQuery().Equals(nameof(WpOrder.PaymentId), documentNumber).ToQuery(),
                LiteDbQueryBuilder.NewQuery().Equals(nameof(WpOrder.TemporaryReceiptNumber), documentNumber).ToQuery(),
                LiteDbQueryBuilder.NewQuery().Equals(nameof(WpOrder.InvoiceId), documentNumber).ToQuery(),
                LiteDbQueryBuilder.NewQuery().Equals(nameof(WpOrder.CreditNoteId), documentNumber).ToQuery(),
                LiteDbQueryBuilder.NewQuery().Equals(nameof(WpOrder.DocumentNumber), documentNumber).ToQuery());

            return _database.GetOne<WpOrder>(supplier.Subdomain, qb.ToQuery());
        }

        /// <summary>
        /// Fetches one order by id and caches it only when the server returned one.
        /// </summary>
        public async Task<WpOrder> FetchAndCacheOrderAsync(Supplier supplier, int id)
        {
            var order = await _fetch.GetOrderAsync(supplier, id);
            if (order != null)
            {
                UpsertOrder(supplier, order);
            }

            return order;
        }

        /// <summary>
        /// Fetches by a list of invoice ids but handles the result as a single order, which is
        /// cached and returned.
        /// </summary>
        public async Task<WpOrder> FetchAndCacheInvoiceOrdersAsync(Supplier supplier, IList<string> invoiceIds)
        {
            var orders = await _fetch.GetOrderByInvoiceIdsAsync(supplier, invoiceIds);
            UpsertOrder(supplier, orders);

            return orders;
        }

        public async Task<WpOrder> FetchAndCacheCreditNoteOrderAsync(Supplier supplier, string creditNoteId)
        {
            var orders = await _fetch.GetOrderByCreditNoteIdAsync(supplier, creditNoteId);
            UpsertOrder(supplier, orders);

            return orders;
        }

        public async Task FetchAndCacheOrders(Supplier supplier, IList<int> ids)
        {
            IList<WpOrder> orders = await _fetch.GetOrdersAsync(supplier, ids);
            UpsertOrders(supplier, orders);
        }

        /// <summary>
        /// Orders are annotated with their trips before caching so the trip fields, such as the
        /// driver email, are stored with them.
        /// </summary>
        public async Task<IList<WpOrder>> FetchAndCacheTripOrders(Supplier supplier, IList<int> ids, IList<LvTrip> trips)
        {
            IList<WpOrder> orders = await _fetch.GetOrdersAsync(supplier, ids);
            _tripAnnotationService.AnnotateOrdersWithTrip(supplier, orders, trips);
            UpsertOrders(supplier, orders);
            return orders;
        }

        public async Task FetchAndCachePaymentOrdersCreatedInApp(Supplier supplier, DateTime startDate, DateTime endDate)
        {
            // Example: start and end on the same day request that day from 00:00 up to, but
            // excluding, 00:00 of the next day.
            IList<WpOrder> orders = await _fetch.GetPaymentOrdersCreatedInAppAsync(supplier, startDate.Date, endDate.Date.AddDays(1));
            UpsertOrders(supplier, orders);
        }

        public IList<WpOrder> GetPaymentOrders(Supplier supplier, DateTime startDate, DateTime endDate)
        {
            var q = LiteDbQueryBuilder.NewQuery();
            q.In(nameof(WpOrder.StatusSlug), WpOrderStatuses.PaymentRelatedStatusSlugs.Select(v => new BsonValue(v)).ToArray());
            // Same whole-day range as the server request above, applied to cached payment-related
            // records.
            q.GreaterThanOrEqual(nameof(WpOrder.CreatedAt), startDate.Date);
            q.LessThan(nameof(WpOrder.CreatedAt), endDate.Date.AddDays(1));

            return _database.Get<WpOrder>(supplier.Subdomain, q.ToQuery());
        }

        /// <summary>
        /// Returns only notes flagged as customer notes for the order.
        /// </summary>
        public IList<WpOrderNote> GetOrderNotes(Supplier supplier, int orderId)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            queryBuilder.Equals(nameof(WpOrderNote.OrderId), orderId);
            queryBuilder.Equals(nameof(WpOrderNote.IsCustomerNote), true);

            return _database.Get<WpOrderNote>(supplier.Subdomain, queryBuilder.ToQuery());
        }

        public async Task<IList<WpOrderNote>> FetchAndCacheOrderNotesAsync(Supplier supplier, int orderId)
        {
            var fetchedData = await _fetch.GetOrderNotesAsync(supplier, orderId);
            // Annotation and storage run as a separate task that is not awaited, so the fetched
            // notes are returned before they may be stored.
            Task.Factory.StartNew(() =>
            {
                _orderIntegrity.Annotate(fetchedData, orderId);
                _database.Upsert(supplier.Subdomain, fetchedData.ToList());
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Current);

            return fetchedData;
        }

        /// <summary>
        /// Removes cached payment-related records that the incoming orders supersede, matched by
        /// any shared number. It sends OfflineTemporaryOrderRemoved when something was deleted.
        /// </summary>
        private void DeleteMatchingPaymentRelatedDocumentsInCache(Supplier supplier, IList<WpOrder> orders)
        {
            if (orders.IsNullOrEmpty())
            {
                return;
            }

            // Null entries are skipped, and only incoming records whose status is a document
            // status, compared without case, contribute numbers.
            var documentOrders = orders.Where(o => o != null)
                .Where(i => WpOrderStatuses.DocumentStatusSlugs.Any(status => status.EqualsIgnoreCase(i.StatusSlug)))
                .ToList();

            // Example: an incoming invoice with InvoiceId "A-7" and TemporaryReceiptNumber "T-2"
            // contributes both values; empty fields contribute nothing.
            var documentNumbers = new List<List<string>>
                    {
                        documentOrders.Where(w => !w.PaymentId.IsNullOrEmpty()).Select(i => i.PaymentId).ToList(),
                        documentOrders.Where(w => !w.DocumentNumber.IsNullOrEmpty()).Select(i => i.DocumentNumber).ToList(),
                        documentOrders.Where(w => !w.InvoiceId.IsNullOrEmpty()).Select(i => i.InvoiceId).ToList(),
                        documentOrders.Where(w => !w.CreditNoteId.IsNullOrEmpty()).Select(i => i.CreditNoteId).ToList(),
                        documentOrders.Where(w => !w.TemporaryReceiptNumber.IsNullOrEmpty()).Select(i => i.TemporaryReceiptNumber).ToList()
                    }
                    .SelectMany(i => i)
                    .ToList();


            // Duplicates are removed so each number appears once in the In lists.
            var matchingDocuments = GetPaymentRelatedDocumentBasedOnGivenNumbers(supplier, documentNumbers.Distinct().ToList());
            if (!matchingDocuments.IsNullOrEmpty())
            {
                // Deletion uses the records returned by the query, so only records found in the
                // main collection are removed.
                _database.Delete(supplier.Subdomain, matchingDocuments);
                MessagingCenter.Send<object>(this, "OfflineTemporaryOrderRemoved");
            }
        }

        /// <summary>
        /// Finds cached records with a document status where any of five number fields holds one of
        /// the given numbers.
        /// </summary>
        private List<WpOrder> GetPaymentRelatedDocumentBasedOnGivenNumbers(Supplier supplier, IList<string> documentNumbers)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();

            queryBuilder.In(nameof(WpOrder.StatusSlug), WpOrderStatuses.DocumentStatusSlugs.Select(v => new BsonValue(v)).ToArray());
            var isDocumentNumberFound = LiteDbQueryBuilder.NewQuery()
                .In(nameof(WpOrder.DocumentNumber), documentNumbers.Select(v => new BsonValue(v)).ToArray());
            var isInvoiceNumberFound = LiteDbQueryBuilder.NewQuery()
                .In(nameof(WpOrder.InvoiceId), documentNumbers.Select(v => new BsonValue(v)).ToArray());
            var isCreditNoteFound = LiteDbQueryBuilder.NewQuery()
                .In(nameof(WpOrder.CreditNoteId), documentNumbers.Select(v => new BsonValue(v)).ToArray());
            var isPaymentIdFound = LiteDbQueryBuilder.NewQuery()
                .In(nameof(WpOrder.PaymentId), documentNumbers.Select(v => new BsonValue(v)).ToArray());
            var isTemporaryNumberFound = LiteDbQueryBuilder.NewQuery()
                .In(nameof(WpOrder.TemporaryReceiptNumber), documentNumbers.Select(v => new BsonValue(v)).ToArray());
            queryBuilder.Or(
                isDocumentNumberFound.ToQuery(),
                isInvoiceNumberFound.ToQuery(),
                isCreditNoteFound.ToQuery(),
                isPaymentIdFound.ToQuery(),
                isTemporaryNumberFound.ToQuery()
            );
            return _database.Get<WpOrder>(supplier.Subdomain, queryBuilder.ToQuery());
        }

        /// <summary>
        /// Posts pick details for several orders and reports only whether the server answered with
        /// a success status; the cache is not changed.
        /// </summary>
        public async Task<bool> UpdateBulkOrdersPickDetailsAsync(Supplier supplier, IEnumerable<int> ordersIds, int userId)
        {
            var response = await _fetch.PostBulkUpdateOrderPickDetailsAsync(supplier, ordersIds, userId);

            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Returns the list unchanged when no codes are given; otherwise keeps orders whose
        /// OrderSplitGroup is one of the codes.
        /// </summary>
        [Obsolete("Not needed; remove once done with history")]
        public IList<WpOrder> FilterBasedOnSupplierCode(IList<string> supplierCodes, IList<WpOrder> originalList)
        {
            if (supplierCodes.IsNullOrEmpty())
            {
                return originalList;
            }

            return originalList.Where(x => supplierCodes.Contains(x.OrderSplitGroup)).ToList();
        }

        /// <summary>
        /// Visibility is decided by the integrity service, which also receives the settings
        /// service.
        /// </summary>
        private bool IsVisibleToCurrentUser(WpOrder order, WpUser user, bool isRep)
        {
            return _orderIntegrity.IsVisibleToCurrentUserInBoRep(order, user, isRep, _settings);
        }

        /// <summary>
        /// Loads redeemed coupons by fulfiller or by customer and wraps each one as a WpOrder; any
        /// other mode returns an empty list without a request.
        /// </summary>
        public async Task<IList<WpOrder>> GetRedeemedCouponOrders(Supplier currentSupplier, WpUser user, NorroVoEnum mode, int pageSize)
        {
            List<ConsumerRedeemedCouponItem> redeemedCouponList;
            // A null user gives id 0 for the fulfiller query, while the customer query receives
            // the user object itself.
            int userId = user?.Id ?? 0;
            switch (mode)
            {
                case NorroVoEnum.ByFulfiller:
                    redeemedCouponList = await _fetch.GetRedeemedCouponListByFulfillerIdAsync(currentSupplier, userId, pageSize);
                    break;
                case NorroVoEnum.ByCustomer:
                    redeemedCouponList = await _fetch.GetRedeemedCouponListByCustomer(currentSupplier, user, pageSize);
                    break;
                default:
                    return new List<WpOrder>();
            }

            // Each coupon's position in the list is passed to the WpOrder constructor together
            // with the coupon.
            return redeemedCouponList.Select((item, index) => new WpOrder(index, item)).ToList();
        }
    }
}
