/*
 * Declares the Refit client contract for order, customer and product queries against a REST
 * service. Refit generates the implementation and turns each method into a GET whose path comes
 * from the attribute, while the parameters become query keys under their AliasAs names. Every
 * route that sets to_compress=true returns the raw HttpResponseMessage, so the caller must read
 * and decode the body itself. The other routes are deserialized into order, user or product
 * containers. Many methods are overloads that differ only in the filters they send, so the
 * argument types a caller passes decide which query is built.
 */
namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
    using global::Alvevo.Arclight.Base.Core.Models.WordPress.Containers;
    using global::Refit;
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading.Tasks;

    /// <summary>
    /// Refit applies this interface-level header to every method below, so each request carries an
    /// Authorization header with the Basic scheme.
    /// </summary>
    [Headers("Authorization: Basic")]
    public interface IWpRestApiCachedApiV4 : IRestApiEndpoint
    {
        /// <summary>
        /// With statuses holding "a" and "b", CollectionFormat.Multi repeats the key as
        /// status=a&amp;status=b, and a null list adds no status key. A call with only a customer
        /// id and an int resolves to this overload.
        /// </summary>
        [Get("/orders?to_compress=true")]
        Task<HttpResponseMessage> GetCustomerOrdersCompressed([AliasAs("customer_id")] int customerId, [AliasAs("limit")] int limit, [Query(CollectionFormat.Multi), AliasAs("status")] IList<string> statuses = null);

        /// <summary>
        /// The route fixes limit=-1 instead of taking it from a parameter. A call with a customer
        /// id followed by two strings resolves here.
        /// </summary>
        [Get("/orders?to_compress=true&limit=-1")]
        Task<HttpResponseMessage> GetCustomerOrdersCompressed([AliasAs("customer_id")] int customerId, [AliasAs("created_at_min")] string createdAtMin, [AliasAs("created_at_max")] string createdAtMax, [Query(CollectionFormat.Multi), AliasAs("status")] IList<string> statuses = null);

        /// <summary>
        /// Because limit defaults to -1, a call with only a customer id and one string binds here
        /// rather than to the two-string overload above, and it sends only the upper bound.
        /// </summary>
        [Get("/orders?to_compress=true")]
        Task<HttpResponseMessage> GetCustomerOrdersCompressed([AliasAs("customer_id")] int customerId, [AliasAs("created_at_max")] string createdAtMax, [AliasAs("limit")] int limit = -1, [Query(CollectionFormat.Multi), AliasAs("status")] IList<string> statuses = null);

        /// <summary>
        /// to_compress=false goes with a typed return. Refit deserializes the body into
        /// WpOrdersContainer, and a non-success status surfaces as an ApiException rather than as a
        /// response the caller inspects.
        /// </summary>
        [Get("/orders?to_compress=false")]
        Task<WpOrdersContainer> GetCustomerOrderById([AliasAs("customer_id")] int customerId, [AliasAs("id")] string orderId, [Query(CollectionFormat.Multi), AliasAs("status")] IList<string> statuses = null);

        /// <summary>
        /// This sends the same query as GetCustomerOrderById but filters on the number key instead
        /// of id.
        /// </summary>
        [Get("/orders?to_compress=false")]
        Task<WpOrdersContainer> GetCustomerDocumentByNumber([AliasAs("customer_id")] int customerId, [AliasAs("number")] string documentNumber, [Query(CollectionFormat.Multi), AliasAs("status")] IList<string> statuses = null);

        [Get("/orders?to_compress=true")]
        Task<HttpResponseMessage> GetRepresentativeOrdersCompressed([AliasAs("rep_id")] int representativeId, [AliasAs("limit")] int limit, [Query(CollectionFormat.Multi), AliasAs("status")] IList<string> statuses = null);

        [Get("/orders?to_compress=true&limit=-1")]
        Task<HttpResponseMessage> GetRepresentativeOrdersCompressed([AliasAs("rep_id")] int repId, [AliasAs("created_at_min")] string createdAtMin, [AliasAs("created_at_max")] string createdAtMax, [Query(CollectionFormat.Multi), AliasAs("status")] IList<string> statuses = null);

        /// <summary>
        /// No customer or rep key is sent, so the only filters are the two created_at bounds and
        /// the statuses.
        /// </summary>
        [Get("/orders?to_compress=true&limit=-1")]
        Task<HttpResponseMessage> GetOrdersCompressed([AliasAs("created_at_min")] string createdAtMin, [AliasAs("created_at_max")] string createdAtMax, [Query(CollectionFormat.Multi), AliasAs("status")] IList<string> statuses = null);

        /// <summary>
        /// Every argument is required, but Refit drops null query values, so a caller with no lower
        /// bound can pass null and that key is left out.
        /// </summary>
        [Get("/orders")]
        Task<WpOrdersContainer> GetRepresentativeOrders([AliasAs("rep_id")] int repId, [AliasAs("page")] int pageNumber, [AliasAs("limit")] int pageSize, [AliasAs("orderby[updated_at]")] string orderBy, [AliasAs("updated_at_min")] string updatedAtMin, [AliasAs("created_at_min")] string createdAtMin, [AliasAs("created_at_max")] string createdAtMax);

        /// <summary>
        /// Multi adds one custom_fields[Invoice ID][string][in] key per element, so a list of three
        /// ids sends the key three times. The custom-field lookups below each take a single string
        /// and use contains.
        /// </summary>
        [Get("/orders")]
        Task<WpOrdersContainer> GetInvoiceOrderBasedOnDocumentNumber([AliasAs("custom_fields[Invoice ID][string][in]"), Query(CollectionFormat.Multi)] IList<string> invoiceId);

        [Get("/orders")]
        Task<WpOrdersContainer> GetCreditNoteOrderBasedOnDocumentNumber([AliasAs("custom_fields[Credit Note ID][string][contains]")] string creditNoteId);

        [Get("/orders")]
        Task<WpOrdersContainer> GetTripSummaryOrdersBasedOnTripID([AliasAs("custom_fields[Trip ID][string][contains]")] string tripId);

        [Get("/orders")]
        Task<WpOrdersContainer> GetPaymentBasedOnDocumentNumber([AliasAs("custom_fields[Payment ID][string][contains]")] string paymentId);

        [Get("/orders")]
        Task<WpOrdersContainer> GetOrders([AliasAs("number")] string documentId, [Query(CollectionFormat.Multi), AliasAs("status")] IList<string> statuses = null);

        /// <summary>
        /// The custom-field condition is fixed in the route, so callers can't change or drop it;
        /// only the rep id and statuses vary. The next three methods follow the same pattern with
        /// Unapplied Amount or a customer id.
        /// </summary>
        [Get("/orders?to_compress=true&limit=-1&custom_fields[Outstanding][float][>]=0")]
        Task<HttpResponseMessage> GetRepresentativeOutstandingDocumentsCompressed([AliasAs("rep_id")] int repId, [Query(CollectionFormat.Multi), AliasAs("status")] IList<string> statuses = null);

        [Get("/orders?to_compress=true&limit=-1&custom_fields[Unapplied Amount][float][>]=0")]
        Task<HttpResponseMessage> GetRepresentativeUnappliedDocumentsCompressed([AliasAs("rep_id")] int repId, [Query(CollectionFormat.Multi), AliasAs("status")] IList<string> statuses = null);

        [Get("/orders?to_compress=true&limit=-1&custom_fields[Outstanding][float][>]=0")]
        Task<HttpResponseMessage> GetCustomerOutstandingDocumentsCompressed([AliasAs("customer_id")] int customerId, [Query(CollectionFormat.Multi), AliasAs("status")] IList<string> statuses = null);

        [Get("/orders?to_compress=true&limit=-1&custom_fields[Unapplied Amount][float][>]=0")]
        Task<HttpResponseMessage> GetCustomerUnappliedDocumentsCompressed([AliasAs("customer_id")] int customerId, [Query(CollectionFormat.Multi), AliasAs("status")] IList<string> statuses = null);

        [Get("/orders?to_compress=true")]
        Task<HttpResponseMessage> GetRepresentativeOrdersCompressedCreatedAtMax([AliasAs("rep_id")] int repId, [AliasAs("created_at_max")] string createdAtMax, [AliasAs("limit")] int limit, [Query(CollectionFormat.Multi), AliasAs("status")] IList<string> statuses = null);

        [Get("/orders?to_compress=true")]
        Task<HttpResponseMessage> GetCustomerOrdersCompressedCreatedAtMax([AliasAs("customer_id")] int customerId, [AliasAs("created_at_max")] string createdAtMax, [AliasAs("limit")] int limit, [Query(CollectionFormat.Multi), AliasAs("status")] IList<string> statuses = null);

        [Get("/orders?to_compress=true")]
        Task<HttpResponseMessage> GetRepresentativeOrdersCompressedCreatedAtMin([AliasAs("rep_id")] int repId, [AliasAs("created_at_min")] string createdAtMin, [AliasAs("limit")] int limit, [Query(CollectionFormat.Multi), AliasAs("status")] IList<string> statuses = null);

        /// <summary>
        /// No rep_id is sent here. Apart from limit and status, the only narrowing is the Created
        /// By custom-field match.
        /// </summary>
        [Get("/orders?to_compress=true")]
        Task<HttpResponseMessage> GetRepresentativeOrdersFilteredByCreatedByCompressed([AliasAs("limit")] int limit, [AliasAs("custom_fields[Created By][string][contains]")] string createdByString, [Query(CollectionFormat.Multi), AliasAs("status")] IList<string> statuses = null);

        [Get("/orders?to_compress=false")]
        Task<WpOrdersContainer> SearchRepresentativeOrder([AliasAs("rep_id")] int repId, [AliasAs("id")] string orderId, [Query(CollectionFormat.Multi), AliasAs("status")] IList<string> statuses = null);

        [Get("/orders?to_compress=false")]
        Task<WpOrdersContainer> SearchRepresentativeOrderByDocumentNumber([AliasAs("rep_id")] int repId, [AliasAs("number")] string documentNumber, [Query(CollectionFormat.Multi), AliasAs("status")] IList<string> statuses = null);

        /// <summary>
        /// This is the widest order query. Because null id, bounds or type are left out of the
        /// query string, a caller can combine any subset of these filters.
        /// </summary>
        [Get("/orders?to_compress=true")]
        Task<HttpResponseMessage> GetRepresentativeOrdersCompressed([AliasAs("rep_id")] int representativeId, [AliasAs("id")] string orderId, [AliasAs("created_at_min")] string createdAtMinimum, [AliasAs("created_at_max")] string createdAtMaximum, [AliasAs("limit")] int limit, [Query(CollectionFormat.Multi), AliasAs("status")] IList<string> statuses = null, [AliasAs("type")] string documentType = null);

        /// <summary>
        /// The DateTime? argument is sent under created_at_min despite its parameter name. Refit
        /// formats it, unlike the string bounds elsewhere, which arrive already formatted by the
        /// caller.
        /// </summary>
        [Get("/orders?to_compress=true")]
        Task<HttpResponseMessage> GetCustomerOrdersCompressed([AliasAs("customer_id")] int customerId, [AliasAs("id")] string orderId, [AliasAs("created_at_min")] DateTime? minimumUpdatedAt, [AliasAs("created_at_max")] string createdAtMaximum, [AliasAs("limit")] int limit, [Query(CollectionFormat.Multi), AliasAs("status")] IList<string> statuses = null);

        /// <summary>
        /// Each GetUser and GetUsers form sends include_product_licences only in the overload that
        /// takes the bool, and the shorter forms send no such key.
        /// </summary>
        [Get("/customers")]
        Task<WpUsersContainer> GetUser([AliasAs("id")] int id);

        [Get("/customers")]
        Task<WpUsersContainer> GetUser([AliasAs("id")] int id, [AliasAs("include_product_licences")] bool includeProductLicenses);

        /// <summary>
        /// With ids 3 and 7 this sends id=3&amp;id=7, so one request fetches several customers.
        /// </summary>
        [Get("/customers")]
        Task<WpUsersContainer> GetUsers([AliasAs("id"), Query(CollectionFormat.Multi)] IList<int> ids);

        [Get("/customers")]
        Task<WpUsersContainer> GetUsers([AliasAs("id"), Query(CollectionFormat.Multi)] IList<int> ids, [AliasAs("include_product_licences")] bool includeProductLicenses);

        [Get("/customers")]
        Task<WpUsersContainer> GetRepresentativeUsers([AliasAs("rep_id")] int repId, [AliasAs("page")] int pageNumber, [AliasAs("limit")] int pageSize);

        [Get("/customers")]
        Task<WpUsersContainer> GetRepresentativeUsers([AliasAs("rep_id")] int repId, [AliasAs("page")] int pageNumber, [AliasAs("limit")] int pageSize, [AliasAs("include_product_licences")] bool includeProductLicenses);

        /// <summary>
        /// orderBy goes out under the literal key orderby[updated_at], and updatedAtMin is sent as
        /// updated_at_min, which makes this the incremental variant of the paginated customer
        /// listing.
        /// </summary>
        [Get("/customers")]
        Task<WpUsersContainer> GetRepresentativeUsers([AliasAs("rep_id")] int repId, [AliasAs("page")] int pageNumber, [AliasAs("limit")] int pageSize, [AliasAs("orderby[updated_at]")] string orderBy, [AliasAs("updated_at_min")] string updatedAtMin);

        [Get("/customers")]
        Task<WpUsersContainer> GetRepresentativeUsers([AliasAs("rep_id")] int repId, [AliasAs("page")] int pageNumber, [AliasAs("limit")] int pageSize, [AliasAs("orderby[updated_at]")] string orderBy, [AliasAs("updated_at_min")] string updatedAtMin, [AliasAs("include_product_licences")] bool includeProductLicenses);

        /// <summary>
        /// The role-id overloads fix limit=-1 in the route. They differ from the id-list GetUsers
        /// only in element type, string versus int, and that type is what selects role_id rather
        /// than id as the key.
        /// </summary>
        [Get("/customers?limit=-1")]
        Task<WpUsersContainer> GetUsers([AliasAs("role_id"), Query(CollectionFormat.Multi)] IList<string> roleIds);

        [Get("/customers?limit=-1")]
        Task<WpUsersContainer> GetUsers([AliasAs("role_id"), Query(CollectionFormat.Multi)] IList<string> roleIds, [AliasAs("include_product_licences")] bool includeProductLicenses);

        /// <summary>
        /// limit and search are placeholders inside the route's query string and are filled from
        /// the parameters aliased to those names. role_id and rep_id are appended as ordinary query
        /// keys.
        /// </summary>
        [Get("/customers?limit={limit}&search={search}")]
        Task<WpUsersContainer> GetUsersWithSearch([AliasAs("role_id"), Query(CollectionFormat.Multi)] IList<string> roleIds, [AliasAs("rep_id")] int repId, [AliasAs("limit")] int limit, [AliasAs("search")] string search);

        [Get("/customers?limit={limit}&search={search}")]
        Task<WpUsersContainer> GetUsersWithSearch([AliasAs("role_id"), Query(CollectionFormat.Multi)] IList<string> roleIds, [AliasAs("rep_id")] int repId, [AliasAs("limit")] int limit, [AliasAs("search")] string search, [AliasAs("include_product_licences")] bool includeProductLicenses);

        /// <summary>
        /// Without a rep id no rep_id key is sent, so only role ids, limit and the search text
        /// narrow the result.
        /// </summary>
        [Get("/customers?limit={limit}&search={search}")]
        Task<WpUsersContainer> GetUsersWithSearch([AliasAs("role_id"), Query(CollectionFormat.Multi)] IList<string> roleIds, [AliasAs("limit")] int limit, [AliasAs("search")] string search);

        [Get("/customers?limit={limit}&search={search}")]
        Task<WpUsersContainer> GetUsersWithSearch([AliasAs("role_id"), Query(CollectionFormat.Multi)] IList<string> roleIds, [AliasAs("limit")] int limit, [AliasAs("search")] string search, [AliasAs("include_product_licences")] bool includeProductLicenses);

        /// <summary>
        /// Every product route fixes status=publish. The compressed ones also fix limit: it is -1
        /// on all of them except the search route, which uses 200.
        /// </summary>
        [Get("/products?to_compress=true&limit=-1&status=publish")]
        Task<HttpResponseMessage> GetAllProductsCompressed();

        [Get("/products?to_compress=true&limit=-1&status=publish")]
        Task<HttpResponseMessage> GetProductsInCategoryCompressed([AliasAs("category_id")] int categoryId);

        [Get("/products?to_compress=true&limit=200&status=publish")]
        Task<HttpResponseMessage> GetProductsUsingSearchCompressed([AliasAs("search")] string searchText);

        [Get("/products?to_compress=true&limit=-1&status=publish")]
        Task<HttpResponseMessage> GetProductUsingBarcodeCompressed([AliasAs("barcode")] string barcode);

        [Get("/products?to_compress=true&limit=-1&status=publish")]
        Task<HttpResponseMessage> GetProductsCompressed([AliasAs("id"), Query(CollectionFormat.Multi)] IList<int> productIds);

        [Get("/products?to_compress=true&limit=-1&status=publish")]
        Task<HttpResponseMessage> GetProductsBySkusCompressed([AliasAs("sku"), Query(CollectionFormat.Multi)] IList<string> skus);

        /// <summary>
        /// This paginated product call returns a typed container, and its page, limit,
        /// orderby[updated_at] and updated_at_min values all come from the arguments.
        /// </summary>
        [Get("/products?status=publish")]
        Task<WpProductsContainer> GetProductsByPaginationApi([AliasAs("page")] int pageNumber, [AliasAs("limit")] int pageSize, [AliasAs("orderby[updated_at]")] string orderBy, [AliasAs("updated_at_min")] string updatedAtMin);
    }
}
