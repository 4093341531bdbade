/*
 * Fetches orders, coupons and document numbers from a remote REST service for a given supplier,
 * using the connectivity object to build a typed endpoint and sending each request through
 * CallWpEndpointAsync. Most order queries ask for a compressed response, then read the response
 * body as a stream and have the gzip helper decompress and deserialize it into a
 * WpOrdersContainer. The search, pagination and document-number calls get an already-deserialized
 * result instead. List methods return an empty list rather than null when nothing comes back, and
 * single-order lookups return null. Date-range methods format bounds with ToIso8601Format, and
 * several first pass the upper bound through GetTomorrowMidnight.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Endpoint;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Containers;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class FetchService : IFetchService
    {
		/// <summary>
		/// Fetches a customer's orders through GetCustomerUnappliedDocumentsCompressed, filtered by
		/// the given status slugs. A null container or a container with null Orders both produce a
		/// new empty list, so callers can iterate the result without a null check.
		/// </summary>
		public async Task<IList<WpOrder>> GetCustomerUnappliedDocumentsFromCachedApiV4Async(Supplier supplier, int customerId,
			IList<string> statuses)
		{
			var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

			// The request is wrapped in a lambda rather than awaited here, so CallWpEndpointAsync
			// is the one that invokes it.
			var response = await CallWpEndpointAsync(async () => { return await endpoint.GetCustomerUnappliedDocumentsCompressed(customerId, statuses); });

			// The body stream is awaited before decompression, because UnzipAndDeserialize takes a
			// Stream, not the pending task.
			var compressedResponse = response.Content.ReadAsStreamAsync();
            Stream stream = await compressedResponse;
            var result = _gzip.UnzipAndDeserialize<WpOrdersContainer>(stream);

            return result?.Orders ?? new List<WpOrder>();
		}
		
		/// <summary>
		/// Sends the customer id, a result limit and status slugs to the (int, int, statuses)
		/// overload of GetCustomerOrdersCompressed.
		/// </summary>
		public async Task<IList<WpOrder>> GetCustomerProformaInvoicesFromCachedApiV4Async(Supplier supplier, int customerId, int limit,
			IList<string> statuses)
		{
			var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

			var response = await CallWpEndpointAsync(async () => { return await endpoint.GetCustomerOrdersCompressed(customerId, limit, statuses); });
			
			var compressedResponse = response.Content.ReadAsStreamAsync();
            Stream stream = await compressedResponse;
            var result = _gzip.UnzipAndDeserialize<WpOrdersContainer>(stream);

            return result?.Orders ?? new List<WpOrder>();
		}
			
		/// <summary>
		/// Makes the same request as GetCustomerProformaInvoicesFromCachedApiV4Async, so the
		/// documents returned depend only on the statuses and limit the caller passes.
		/// </summary>
		public async Task<IList<WpOrder>> GetCustomerPendingApprovalPaymentDocumentsFromCachedApiV4Async(Supplier supplier, int customerId, int limit,
			IList<string> statuses)
		{
			var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

			var response = await CallWpEndpointAsync(async () => { return await endpoint.GetCustomerOrdersCompressed(customerId, limit, statuses); });
			
			var compressedResponse = response.Content.ReadAsStreamAsync();
            Stream stream = await compressedResponse;
            var result = _gzip.UnzipAndDeserialize<WpOrdersContainer>(stream);

            return result?.Orders ?? new List<WpOrder>();
		}

		/// <summary>
		/// Queries a representative's orders created between two bounds. The lower bound is sent as
		/// given. The upper bound is first passed through GetTomorrowMidnight.
		/// </summary>
		public async Task<IList<WpOrder>> GetRepresentativeOrdersBasedOnDateFromCachedApiV4Async(Supplier supplier, int representativeId,
			IList<string> statuses, DateTime createdAtMin, DateTime createdAtMax)
		{
			var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

			// Only the upper bound is adjusted, and the parameter is overwritten, so the original
			// createdAtMax value is not used after this line.
			createdAtMax = createdAtMax.GetTomorrowMidnight();
            var response = await CallWpEndpointAsync(async () =>
			await endpoint.GetRepresentativeOrdersCompressed(representativeId, createdAtMin.ToIso8601Format(), createdAtMax.ToIso8601Format(), statuses));
            var compressedResponse = response.Content.ReadAsStreamAsync();
            Stream stream = await compressedResponse;
            var result = _gzip.UnzipAndDeserialize<WpOrdersContainer>(stream);

            return result?.Orders ?? new List<WpOrder>();
		}

		/// <summary>
		/// Same date handling as the representative query, but with no customer or representative
		/// filter. It returns orders from every owner that match the statuses.
		/// </summary>
		public async Task<IList<WpOrder>> GetOrdersBasedOnDateFromCachedApiV4Async(Supplier supplier, IList<string> statuses, DateTime createdAtMin,
			DateTime createdAtMax)
		{
			var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

			createdAtMax = createdAtMax.GetTomorrowMidnight();
            var response = await CallWpEndpointAsync(async () =>
			await endpoint.GetOrdersCompressed(createdAtMin.ToIso8601Format(), createdAtMax.ToIso8601Format(), statuses));
            var compressedResponse = response.Content.ReadAsStreamAsync();
            Stream stream = await compressedResponse;
            var result = _gzip.UnzipAndDeserialize<WpOrdersContainer>(stream);

            return result?.Orders ?? new List<WpOrder>();
		}
		
		/// <summary>
		/// Paged variant that takes no statuses and returns a container directly instead of a
		/// compressed stream. updatedAtMin and createdAtMin are sent as given; only createdAtMax
		/// goes through GetTomorrowMidnight.
		/// </summary>
		public async Task<IList<WpOrder>> GetRepresentativeOrdersBasedOnDateFromCachedApiV4PaginationAsync(Supplier supplier, int representativeId, int pageIndex, int pageSize, string orderBy,
			DateTime updatedAtMin, DateTime createdAtMin,
			DateTime createdAtMax)
		{
			var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

			// Callers pass a zero-based page index and the endpoint gets a one-based page number:
			// pageIndex 0 becomes page 1, and pageIndex 4 becomes page 5.
			var pageNumber = pageIndex + 1;
			createdAtMax = createdAtMax.GetTomorrowMidnight();

			var container = await CallWpEndpointAsync(async () =>
			await endpoint.GetRepresentativeOrders(representativeId, pageNumber, pageSize, orderBy, updatedAtMin.ToIso8601Format(), createdAtMin.ToIso8601Format(),
				createdAtMax.ToIso8601Format()));

			return container?.Orders ?? new List<WpOrder>();
		}

		/// <summary>
		/// Uses the (int, string, string, statuses) overload of GetCustomerOrdersCompressed. The
		/// two formatted date strings select it over the limit-based overloads used elsewhere in
		/// this class.
		/// </summary>
		public async Task<IList<WpOrder>> GetCustomerOrdersBasedOnDateFromCachedApiV4Async(Supplier supplier, int customerId, IList<string> statuses,
			DateTime createdAtMin, DateTime createdAtMax)
		{
			var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

			createdAtMax = createdAtMax.GetTomorrowMidnight();
            var response = await CallWpEndpointAsync(async () =>
			await endpoint.GetCustomerOrdersCompressed(customerId, createdAtMin.ToIso8601Format(), createdAtMax.ToIso8601Format(), statuses));
            var compressedResponse = response.Content.ReadAsStreamAsync();
            Stream stream = await compressedResponse;
            var result = _gzip.UnzipAndDeserialize<WpOrdersContainer>(stream);

            return result?.Orders ?? new List<WpOrder>();
		}
	
		/// <summary>
		/// Finds orders by document number. The status filter is not a parameter; it is always
		/// WpOrderStatuses.TripSaveValidStatusSlugs.
		/// </summary>
		public async Task<IList<WpOrder>> GetTripRelatedOrdersBasedOnDocumentNumberFromCachedApiV4Async(Supplier currentSupplier, string documentNumber)
		{
			var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(currentSupplier);

            var container = await CallWpEndpointAsync(async () => await endpoint.GetOrders(documentNumber, WpOrderStatuses.TripSaveValidStatusSlugs));

			return container?.Orders ?? new List<WpOrder>();
		}
		
		/// <summary>
		/// Sends the date as an upper bound after converting it to UTC. Unlike
		/// GetRepresentativeOrdersBeforeDateFromCachedApiV4Async, it does not call
		/// GetTomorrowMidnight, so the exact converted instant is used.
		/// </summary>
		public async Task<IList<WpOrder>> GetRepresentativeOrdersBeforeDateFromCachedApiV4CreatedAtMaxAsync(Supplier supplier, DateTime date, int representativeId,
			IList<string> statuses, int limit)
		{
			var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

			var createdAtMax = date;
			
			// ToUniversalTime leaves a Utc-kind value unchanged and treats Local and Unspecified
			// kinds as local time. With a local offset of +2 hours, 10:00 becomes 08:00.
			createdAtMax = createdAtMax.ToUniversalTime();
			var createdAtMaxText = createdAtMax.ToIso8601Format();
			
            var response = await CallWpEndpointAsync(async () =>
				await endpoint.GetRepresentativeOrdersCompressedCreatedAtMax(representativeId, createdAtMaxText, limit, statuses));
            var compressedResponse = response.Content.ReadAsStreamAsync();
            Stream stream = await compressedResponse;
            var result = _gzip.UnzipAndDeserialize<WpOrdersContainer>(stream);

            return result?.Orders ?? new List<WpOrder>();
		}
		
		/// <summary>
		/// The date is converted to UTC and only then passed to GetTomorrowMidnight, so the
		/// adjustment works on the UTC value. Reversing the two calls would apply it to local time
		/// and could give a different instant near midnight.
		/// </summary>
		public async Task<IList<WpOrder>> GetCustomerOrdersBeforeDateFromCachedApiV4CreatedAtMaxAsync(Supplier supplier, DateTime date, int customerId,
			IList<string> statuses, int limit)
		{
			var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

			var createdAtMax = date;
			createdAtMax = createdAtMax.ToUniversalTime();
			createdAtMax = createdAtMax.GetTomorrowMidnight();
			var createdAtMaxText = createdAtMax.ToIso8601Format();
			
            var response = await CallWpEndpointAsync(async () =>
				await endpoint.GetCustomerOrdersCompressedCreatedAtMax(customerId, createdAtMaxText, limit, statuses));
            var compressedResponse = response.Content.ReadAsStreamAsync();
            Stream stream = await compressedResponse;
            var result = _gzip.UnzipAndDeserialize<WpOrdersContainer>(stream);

            return result?.Orders ?? new List<WpOrder>();
		}

		/// <summary>
		/// Converts the date to UTC and sends it as the createdAtMin argument of
		/// GetRepresentativeOrdersCompressedCreatedAtMin, together with the limit and statuses.
		/// GetTomorrowMidnight is not applied.
		/// </summary>
		public async Task<IList<WpOrder>> GetRepresentativeOrdersBeforeDateFromCachedApiV4CreatedAtMinAsync(Supplier supplier, DateTime date, int representativeId,
			IList<string> statuses, int limit)
		{
			var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

			var createdAtMin = date;
			
			createdAtMin = createdAtMin.ToUniversalTime();
			var createdAtMinxText = createdAtMin.ToIso8601Format();
			
            var response = await CallWpEndpointAsync(async () =>
				await endpoint.GetRepresentativeOrdersCompressedCreatedAtMin(representativeId, createdAtMinxText, limit, statuses));
            var compressedResponse = response.Content.ReadAsStreamAsync();
            Stream stream = await compressedResponse;
            var result = _gzip.UnzipAndDeserialize<WpOrdersContainer>(stream);

            return result?.Orders ?? new List<WpOrder>();
		}
		
		/// <summary>
		/// The createdByString filter is forwarded without checks. When the caller omits limit, at
		/// most 10 is requested.
		/// </summary>
		public async Task<IList<WpOrder>> GetOrdersBasedOnCreatedByFromCachedApiV4Async(Supplier supplier, string createdByString,
			IList<string> statuses, int limit = 10)
		{
			var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);
			
			var response = await CallWpEndpointAsync(async () => await endpoint.GetRepresentativeOrdersFilteredByCreatedByCompressed(limit, createdByString, statuses));
			
			var compressedResponse = response.Content.ReadAsStreamAsync();
            Stream stream = await compressedResponse;
            var result = _gzip.UnzipAndDeserialize<WpOrdersContainer>(stream);

            return result?.Orders ?? new List<WpOrder>();
		}

		/// <summary>
		/// Uses a different API root (IWpRestApiDocumentsV1 from the root URL) and a non-compressed
		/// call. documentTypes is one string forwarded as is, and a null reply becomes an empty
		/// list.
		/// </summary>
		public async Task<IList<DocumentNumberModel>> GetLastDocumentNumbersAsync(Supplier supplier, int representativeId,
			string documentTypes)
		{
			var documentApiV1 = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiDocumentsV1>(supplier);

			var numbers = await CallWpEndpointAsync(async () => await documentApiV1.GetLastDocumentNumbers(representativeId, documentTypes));

			return numbers ?? new List<DocumentNumberModel>();
		}

		/// <summary>
		/// Same conversion order as the customer variant: first UTC, then GetTomorrowMidnight, then
		/// ISO 8601 text. The result is sent as the created-at upper bound.
		/// </summary>
		public async Task<IList<WpOrder>> GetRepresentativeOrdersBeforeDateFromCachedApiV4Async(Supplier supplier, DateTime date, int representativeId, IList<string> statuses,
			int limit)
		{
			var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);
			
			var createdAtMax = date;
			
			createdAtMax = createdAtMax.ToUniversalTime();
			createdAtMax = createdAtMax.GetTomorrowMidnight();
			var createdAtMaxText = createdAtMax.ToIso8601Format();
			
            var response = await CallWpEndpointAsync(async () =>
				await endpoint.GetRepresentativeOrdersCompressedCreatedAtMax(representativeId, createdAtMaxText, limit, statuses));
            var compressedResponse = response.Content.ReadAsStreamAsync();
            Stream stream = await compressedResponse;
            var result = _gzip.UnzipAndDeserialize<WpOrdersContainer>(stream);

            return result?.Orders ?? new List<WpOrder>();
		}
		
		/// <summary>
		/// Search by order id string for one representative, filtered by statuses. The result
		/// arrives as a container, with no gzip step.
		/// </summary>
		public async Task<IList<WpOrder>> GetRepresentativeOrdersBasedOnOrderIdFromCachedApiV4Async(Supplier supplier, int representativeId,
			IList<string> statuses, string orderId)
		{
			var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);
			
			var container = await CallWpEndpointAsync(async () => await endpoint.SearchRepresentativeOrder(representativeId, orderId, statuses));

			return container?.Orders ?? new List<WpOrder>();
		}
		
		/// <summary>
		/// Same shape as the order-id search, but matches by document number through
		/// SearchRepresentativeOrderByDocumentNumber.
		/// </summary>
		public async Task<IList<WpOrder>> GetRepresentativeOrdersBasedOnDocumentNumberFromCachedApiV4Async(Supplier supplier, int representativeId,
			IList<string> statuses, string documentNumber)
		{
			var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);
			
			var container = await CallWpEndpointAsync(async () => await endpoint.SearchRepresentativeOrderByDocumentNumber(representativeId, documentNumber, statuses));

			return container?.Orders ?? new List<WpOrder>();
		}
		  
		/// <summary>
		/// Uses the (int, string, int, statuses) overload of GetCustomerOrdersCompressed, with a
		/// single upper-bound string and a limit. The date gets the same
		/// UTC-then-GetTomorrowMidnight treatment as the other BeforeDate methods.
		/// </summary>
		public async Task<IList<WpOrder>> GetCustomerOrdersStartingBeforeDateFromCachedApiV4Async(Supplier supplier, DateTime date, int customerId, IList<string> statuses,
			int limit)
		{
			var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);
			
			var createdAtMax = date;
			createdAtMax = createdAtMax.ToUniversalTime();
			createdAtMax = createdAtMax.GetTomorrowMidnight();
			var createdAtMaxText = createdAtMax.ToIso8601Format();
			
            var response = await CallWpEndpointAsync(async () => await endpoint.GetCustomerOrdersCompressed(customerId, createdAtMaxText, limit, statuses));
            var compressedResponse = response.Content.ReadAsStreamAsync();
            Stream stream = await compressedResponse;
            var result = _gzip.UnzipAndDeserialize<WpOrdersContainer>(stream);

            return result?.Orders ?? new List<WpOrder>();
		}
        // IFetchService members this version had lost: each calls the endpoint its name and neighbours point to.
        public async Task<IList<WpCoupon>> GetCouponsAsync(Supplier supplier)
        {
            // Coupons come from IWpRestApiCouponsV1 on the root URL rather than the V4 cached API.
            var endpoint = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiCouponsV1>(supplier);
            var coupons = await CallWpEndpointAsync(async () => await endpoint.GetCoupons());
            return coupons ?? new List<WpCoupon>();
        }

        /// <summary>
        /// Returns only the first order from the container. A null container, null Orders or an
        /// empty list all give null, so callers must check for null.
        /// </summary>
        public async Task<WpOrder> GetOrderByInvoiceIdsAsync(Supplier supplier, IList<string> invoiceIds)
        {
            var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);
            var container = await CallWpEndpointAsync(async () => await endpoint.GetInvoiceOrderBasedOnDocumentNumber(invoiceIds));
            return container?.Orders != null && container.Orders.Count > 0 ? container.Orders[0] : null;
        }

        /// <summary>
        /// Looks up by a single credit note id and uses the same first-or-null rule as the invoice
        /// lookup.
        /// </summary>
        public async Task<WpOrder> GetOrderByCreditNoteIdAsync(Supplier supplier, string creditNoteId)
        {
            var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);
            var container = await CallWpEndpointAsync(async () => await endpoint.GetCreditNoteOrderBasedOnDocumentNumber(creditNoteId));
            return container?.Orders != null && container.Orders.Count > 0 ? container.Orders[0] : null;
        }
    }
}
