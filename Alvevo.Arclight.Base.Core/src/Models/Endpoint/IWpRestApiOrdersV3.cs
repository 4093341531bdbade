/*
 * Declares order routes as a Refit client for reading, searching, creating and updating orders.
 * For list arguments marked CollectionFormat.Csv, Refit joins the items into one comma-separated
 * query value. Several routes fix part of their query in the template, so callers supply only the
 * filters that change per call.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress.Containers;
using Refit;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
	[Headers("Authorization: Basic")]
	public interface IWpRestApiOrdersV3 : IRestApiEndpoint
	{
		[Get("/orders/{orderId}")]
		Task<WordPress.Containers.WpOrderContainer> GetOrder(int orderId);

		/// <summary>
		/// With no AliasAs the query key is the parameter name, so ids 12 and 40 are sent as
		/// ids=12,40.
		/// </summary>
		[Get("/orders/search")]
		Task<WordPress.Containers.WpOrdersContainer> GetOrders([Query(Refit.CollectionFormat.Csv)] IList<int> ids);

		/// <summary>
		/// The template fixes the compare operator, the Created By key and an empty value. Per
		/// call, only the comma-joined statuses and the created date range change.
		/// </summary>
		[Get("/orders?custom_order_field_compare=!=&custom_order_field_key=Created By&custom_order_field_value=&filter[limit]=-1")]
		Task<WordPress.Containers.WpOrdersContainer> GetPaymentOrdersCreatedInApp([AliasAs("filter[status]"), Query(Refit.CollectionFormat.Csv)] IList<string> statusSlugs,
			[AliasAs("filter[created_at_min]")] string minimumCreatedAt,
			[AliasAs("filter[created_at_max]")] string maximumCreatedAt);

		/// <summary>
		/// Asks for at most 10 orders sorted by creation date, newest first. The status list goes
		/// under the key status, not filter[status] as in the route above.
		/// </summary>
		[Get("/orders?custom_order_field_key=Created By&filter[orderby]=created&filter[limit]=10&filter[order]=desc")]
		Task<WordPress.Containers.WpOrdersContainer> GetLatestOrderBasedOnCreatedByAndStatuses(
			[AliasAs("custom_order_field_value")] string createdBy,
			[AliasAs("status"), Query(Refit.CollectionFormat.Csv)] IList<string> statusSlugs);
		
		[Post("/orders")]
		Task<WordPress.Containers.WpOrderContainer> PostCreateOrder([Body] WordPress.Containers.WpOrderContainer order);

		[Post("/orders/{orderId}")]
		Task<WordPress.Containers.WpOrderContainer> PostUpdateOrder([Body] WordPress.Containers.WpOrderContainer order, int orderId);

		[Get("/hubs/{userId}/orders/fulfilled")]
		Task<WordPress.Containers.WpOrdersContainer> GetFulfilledOrders(int userId);

		[Post("/orders/preprocess-data")]
		Task<WordPress.Containers.WpOrderContainer> PostOrderCalculateShippingFeeAsync([Body] WordPress.Containers.WpOrderContainer order);

		[Get("/orders/{orderId}/notes")]
		Task<WordPress.Containers.WpOrderNotesContainer> GetOrderNotes(int orderId);

		/// <summary>
		/// Returns the raw HttpResponseMessage, so the reply body is not deserialized and the
		/// caller must check the status and read the content itself.
		/// </summary>
		[Post("/orders/bulk")]
		Task<HttpResponseMessage> PostUpdateOrdersAsync([Body] WordPress.Containers.WpOrdersContainer ordersContainer);

		/// <summary>
		/// The key is fixed in the template and the invoice id becomes custom_order_field_value.
		/// The reply is read as an orders container, so the caller picks the match out of a list.
		/// </summary>
		[Get("/orders?custom_order_field_key=Invoice ID")]
		Task<WordPress.Containers.WpOrdersContainer> GetOrderByInvoiceId(
			[AliasAs("custom_order_field_value")] string invoiceId);

		[Get("/orders?custom_order_field_key=Credit Note ID")]
		Task<WordPress.Containers.WpOrdersContainer> GetOrderByCreditNoteId(
			[AliasAs("custom_order_field_value")] string creditNoteId);
		
	}
}
