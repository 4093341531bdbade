/*
 * Fetches a supplier's store data from the supplier's WordPress REST endpoints: site meta, cloud
 * and portal settings, categories, products, visibility lists and orders. Most methods get a typed
 * endpoint client for one API version (V1, V3, V4 or the cached API) from the connectivity service
 * and run the request through CallWpEndpointAsync. The V4 and cached-API methods read the raw
 * response body as a stream, and the gzip service decompresses and deserializes it. The two
 * settings methods build a URL from the supplier's hostname and call a static HTTP helper. Null
 * results are mostly replaced with empty objects or lists, so callers seldom see null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Endpoint;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.Containers;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Polly;

namespace Alvevo.Arclight.Base.Core.Services;

public partial class FetchService : IFetchService
{ 
    private const int PostCountPerPage = 50;
    private const string TestSiteDomainUrl = "https://test.shop.example";
    private const string V3UrlSuffix = "/wc-api/v3";

    private const string TestSiteConsumerKey = "<CONSUMER_KEY>";

    private const string TestSiteConsumerSecret =
        "<CONSUMER_SECRET>";

    private const string NativeInsightsPortalUrl = "https://insights.example:5001/api/V1/native_insights";

    /// <summary>
    /// Name of the response header in which WordPress REST APIs report the total number of pages
    /// for a paged query.
    /// </summary>
    private const string WpTotalPagesHeader = "X-WP-TotalPages";

    /// <summary>
    /// Builds a typed endpoint client for a given supplier and API version; every method except the
    /// two settings calls starts here.
    /// </summary>
    private readonly IRestConnectivityService _restConnectivity;
    /// <summary>
    /// Decompresses gzip response streams and deserializes the JSON inside into the requested model
    /// type.
    /// </summary>
    private readonly IGzipService _gzip;
    /// <summary>
    /// Supplies the current supplier when a settings method is called with a null supplier.
    /// </summary>
    private readonly ISessionService _session;
    private readonly IAnalyticsService _analytics;
    private readonly IAzureService _azureService;

    private readonly string _journeyPlanMockDataUrl =
        "https://mock-server.example/representatives/1/customers_to_visit";
    
    private readonly string _journeyPlanMockDataApiKey =
        "https://mock-server.example/representatives/1/customers_to_visit";

    private readonly string _customerToVisitTripMockUrl =
        "https://mock-server.example/representatives/1/customers_to_visit?dates=2023-09-28,2023-09-29&include_trips=true";

    /// <summary>
    /// Passed as the limit argument when representative orders are loaded from the cached V4 API.
    /// </summary>
    private const int ApiCacheOrdersLoadLimit = 200;
    private const int ApiLimit = 100;
    
    /// <summary>
    /// The constructor only stores the injected services and does not check them for null, so a
    /// missing dependency fails only when a method first uses it.
    /// </summary>
    public FetchService(
        IRestConnectivityService restConnectivity,
        IGzipService gzip,
        ISessionService session,
        IAzureService azureService)
    {
        _restConnectivity = restConnectivity;
        _gzip = gzip;
        _session = session;
        _azureService = azureService;
    }

    #region General

    /// <summary>
    /// A null supplier returns an empty WpSiteMeta with no network call; unlike the settings
    /// methods below, this one does not fall back to the session's supplier.
    /// </summary>
    public async Task<WpSiteMeta> GetSiteMeta(Supplier supplier)
    {
        if (supplier == null)
        {
            return new WpSiteMeta();
        }
        var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiSettingsV3>(supplier);

        return await CallWpEndpointAsync(async () => await endpoint.GetSiteMeta());
    }

    public async Task<WpCloudSettings> GetCloudSettings(Supplier supplier)
    {
        // Falls back to the session's current supplier; an empty default is returned only when
        // both the argument and the session supplier are null.
        if (supplier == null)
        {
            supplier = _session.Supplier;
        }

        if (supplier == null)
        {
            return new WpCloudSettings();
        }

        // Hostname is inserted as is, so it must be a bare host without a scheme or trailing path.
        var url = $"https://{supplier.Hostname}/wp-json/wc/v1/bo-cloud-settings";

        // The static helper returns the deserialized value directly, so the request has finished
        // before Task.FromResult wraps it; the method never yields.
        var response = RestConnectivityService.InvokeSupplierUrlViaHttpClient<WpCloudSettings>(url, supplier, HttpMethod.Get);

        return await Task.FromResult(response);
    }

    public async Task<WpSettingsPortal> GetSettingsPortal(Supplier supplier)
    {
        if (supplier == null)
        {
            // Uses the same session fallback as GetCloudSettings.
            supplier = _session.Supplier;
        }

        if (supplier == null)
        {
            return new WpSettingsPortal();
        }

        var url = $"https://{supplier.Hostname}/wp-json/wc/v1/bo-settings-portal";

        // Same synchronous call pattern as the cloud settings request, against the portal settings
        // route.
        var response = RestConnectivityService.InvokeSupplierUrlViaHttpClient<WpSettingsPortal>(url, supplier, HttpMethod.Get);

        return await Task.FromResult(response);
    }

    #endregion

    #region Categories

    public async Task<IList<WpCategory>> GetCategoriesAsync(Supplier supplier)
    {
        var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiProductsV3>(supplier);

        var container = await CallWpEndpointAsync(async () => await endpoint.GetProductCategories());

        // Only a null container is replaced; the Categories list is returned exactly as
        // deserialized.
        return container == null ? new List<WpCategory>() : container.Categories;
    }

    #endregion

    #region Products

    public async Task<IList<WpProduct>> GetProductsInCategoriesAsync(Supplier supplier, IEnumerable<int> categoryIds)
    {
        var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiProductsV1>(supplier);

        // The category ids are also joined into a comma string that is passed as the second
        // argument of CallWpEndpointAsync; for example, ids 3 and 7 become "3,7". categoryIds is
        // enumerated twice, once here and once by the endpoint call.
        var products = await CallWpEndpointAsync(async () =>
            await endpoint.GetProductsInCategories(categoryIds), string.Join(',', categoryIds));

        products ??= new List<WpProduct>();

        return products;
    }

    public async Task<IList<WpProduct>> GetProductsInCategoryFromCachedApiV4Async(Supplier supplier, int categoryId)
    {
        var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

        // CallWpEndpointAsync yields the raw HTTP response here; its Content is read as a stream
        // without a null check, and this method catches nothing, so any failure propagates to the
        // caller.
        var content = await (await CallWpEndpointAsync(async () =>
            await endpoint.GetProductsInCategoryCompressed(categoryId)).ConfigureAwait(false)).Content.ReadAsStreamAsync();

        // If the gzip service returns null, an empty container is used, and its Products value is
        // returned as the container's default.
        var productsFromJson = _gzip.UnzipAndDeserialize<WpProductsContainer>(content);

        productsFromJson ??= new WpProductsContainer();
        
        return productsFromJson.Products;
    }
    
    public async Task<IList<WpProduct>> GetProductsFromCachedApiV4ByIdsAsync(Supplier supplier, IEnumerable<int> productIds)
    {
        var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

        var content = await (await CallWpEndpointAsync(async () =>
            await endpoint.GetProductsCompressed(productIds.ToList())).ConfigureAwait(false)).Content.ReadAsStreamAsync();

        var productsFromJson = _gzip.UnzipAndDeserialize<WpProductsContainer>(content);

        productsFromJson ??= new WpProductsContainer();
        
        return productsFromJson.Products;
    }
    
    public async Task<IList<WpProduct>> GetProductsFromCachedApiV4BySkusAsync(Supplier supplier, IEnumerable<string> skus)
    {
        var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

        var content = await (await CallWpEndpointAsync(async () =>
            await endpoint.GetProductsBySkusCompressed(skus.ToList())).ConfigureAwait(false)).Content.ReadAsStreamAsync();

        var productsFromJson = _gzip.UnzipAndDeserialize<WpProductsContainer>(content);

        productsFromJson ??= new WpProductsContainer();
        
        return productsFromJson.Products;
    }

    public async Task<IList<WpProduct>> GetProductsUsingSearchFromCachedApiV4Async(Supplier supplier,
        string searchKeyword)
    {
        // Unlike the other V4 product calls, any exception raised while building the endpoint,
        // sending the request or decompressing is printed through DebugUtils and turned into an
        // empty list. Callers therefore cannot tell a failure from a search with no matches.
        try
        {
            var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

            var content = await (await CallWpEndpointAsync(async () =>
                await endpoint.GetProductsUsingSearchCompressed(searchKeyword)).ConfigureAwait(false)).Content.ReadAsStreamAsync();

            var productsFromJson = _gzip.UnzipAndDeserialize<WpProductsContainer>(content);

            productsFromJson ??= new WpProductsContainer();
            
            return productsFromJson.Products;
        }
        catch (Exception ex)
        {
            DebugUtils.PrintDebugInfo(ex);
            return new List<WpProduct>();
        }
    }
    
    public async Task<IList<WpProduct>> GetProductUsingBarcodeFromCachedApiV4Async(Supplier supplier, string barcode)
    {
        try
        {
            var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

            var content = await (await CallWpEndpointAsync(async () =>
                await endpoint.GetProductUsingBarcodeCompressed(barcode)).ConfigureAwait(false)).Content.ReadAsStreamAsync();

            var productsFromJson = _gzip.UnzipAndDeserialize<WpProductsContainer>(content);

            productsFromJson ??= new WpProductsContainer();
            
            // This is the only V4 product method that also replaces a null Products list, so it
            // never returns null.
            return productsFromJson.Products ?? new List<WpProduct>();
        }
        catch (Exception)
        {
            return new List<WpProduct>();
        }
    }
    
    public async Task<IList<WpProduct>> GetProductsFromCachedApiV4Async(Supplier supplier)
    {
        // Requests the full catalogue as a single compressed payload, so the whole response is
        // decompressed in memory at once.
        var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

        var content = await (await CallWpEndpointAsync(async () =>
            await endpoint.GetAllProductsCompressed()).ConfigureAwait(false)).Content.ReadAsStreamAsync();

        var productsFromJson = _gzip.UnzipAndDeserialize<WpProductsContainer>(content);

        productsFromJson ??= new WpProductsContainer();
        
        return productsFromJson.Products;
    }

    public async Task<IList<WpProduct>> GetProductsApiV4PaginationAsync(
        Supplier supplier, int pageIndex, int pageSize, string orderBy, DateTime updatedAtMin)
    {
        var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

        // Converts the zero-based pageIndex into the one-based page number the endpoint expects;
        // pageIndex 0 requests page 1.
        var pageNumber = pageIndex + 1;

        // This paged endpoint returns a deserialized container directly, not a compressed stream;
        // updatedAtMin is sent as an ISO 8601 string.
        var products = await CallWpEndpointAsync(async () =>
            await endpoint.GetProductsByPaginationApi(pageNumber, pageSize, orderBy, updatedAtMin.ToIso8601Format()));

        return products == null ? new List<WpProduct>() : products.Products;
    }

    public async Task<IList<ProductSummary>> GetProductSummariesAsync(Supplier supplier)
    {
        var endpoint = _restConnectivity.GetRestServiceV1<IWpRestApiProductsV1>(supplier);

        var products = await CallWpEndpointAsync(async () =>
            await endpoint.GetProductSummaries());

        // A null result becomes an empty list, so callers can enumerate without checking.
        products ??= new List<ProductSummary>();

        return products;
    }
    
    public async Task<IList<WpProductVisibility>> GetProductVisibilitiesAsync(Supplier supplier)
    {
        // Uses the cached-API client rather than V4 and passes the supplier's WpConsumerSecret as
        // an argument. The supplier is dereferenced with no null guard, so a null supplier throws.
        var endpoint = _restConnectivity.GetRestServiceCachedApi<IWpRestApiCachedApi>(supplier);

        var content = await (await CallWpEndpointAsync(async () =>
            await endpoint.GetGzipProductVisibilities(supplier.WpConsumerSecret)).ConfigureAwait(false)).Content.ReadAsStreamAsync();

        // The payload is a bare list rather than a wrapped container, so the list type is
        // deserialized directly.
        var productVisibilities = _gzip.UnzipAndDeserialize<IList<WpProductVisibility>>(content);

        productVisibilities ??= new List<WpProductVisibility>();
        
        return productVisibilities;
    }
    
    public async Task<IList<WpCategoryVisibility>> GetCategoryVisibilitiesAsync(Supplier supplier)
    {
        var endpoint = _restConnectivity.GetRestServiceCachedApi<IWpRestApiCachedApi>(supplier);

        // Same flow as the product visibilities, against the category visibility route.
        var content = await (await CallWpEndpointAsync(async () =>
            await endpoint.GetGzipCategoryVisibilities(supplier.WpConsumerSecret)).ConfigureAwait(false)).Content.ReadAsStreamAsync();

        var productVisibilities = _gzip.UnzipAndDeserialize<IList<WpCategoryVisibility>>(content);

        productVisibilities ??= new List<WpCategoryVisibility>();
        
        return productVisibilities;
    }
    
    #endregion

    #region Orders

    public async Task<IList<WpOrder>> GetRepresentativeOrdersAsync(Supplier supplier, int userId, DateTime minimumUpdatedAt)
    {
        var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiRepresentativesV3>(supplier);
        // Sends minimumUpdatedAt as an ISO 8601 string; a null container becomes an empty list.
        var container = await CallWpEndpointAsync(async () => await endpoint.GetOrders(userId, minimumUpdatedAt.ToIso8601Format()));
        return container == null ? new List<WpOrder>() : container.Orders;
    }

    public async Task<IList<WpOrder>> GetFulfilledOrdersAsync(Supplier supplier, int userId)
    {
        var endpoint = _restConnectivity.GetRestServiceV3<IWpRestApiOrdersV3>(supplier);
        // Uses the V3 orders client rather than the representatives client used above.
        var container = await CallWpEndpointAsync(async () => await endpoint.GetFulfilledOrders(userId));
        return container == null ? new List<WpOrder>() : container.Orders;
    }
    
    public async Task<IList<WpOrder>> GetRepresentativeOrdersFromCachedApiV4Async(Supplier supplier, int representativeId)
    {
        var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

        // Passes ApiCacheOrdersLoadLimit (200) as the limit and null as the last argument.
        var content = await (await CallWpEndpointAsync(async () =>
            await endpoint.GetRepresentativeOrdersCompressed(representativeId, ApiCacheOrdersLoadLimit, null)).ConfigureAwait(false)).Content.ReadAsStreamAsync();

        var ordersFromJson = _gzip.UnzipAndDeserialize<WpOrdersContainer>(content);

        return ordersFromJson == null ? new List<WpOrder>() : ordersFromJson.Orders;
    }
    
    public async Task<IList<WpOrder>> GetRepresentativeOutstandingDocumentsFromCachedApiV4Async(Supplier supplier, int representativeId, IList<string> statuses)
    {
        var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

        // The statuses list is forwarded to the endpoint unchanged.
        var content = await (await CallWpEndpointAsync(async () =>
            await endpoint.GetRepresentativeOutstandingDocumentsCompressed(representativeId, statuses)).ConfigureAwait(false)).Content.ReadAsStreamAsync();

        var ordersFromJson = _gzip.UnzipAndDeserialize<WpOrdersContainer>(content);

        return ordersFromJson == null ? new List<WpOrder>() : ordersFromJson.Orders;
    }

    
    public async Task<IList<WpOrder>> GetRepresentativeUnappliedDocumentsFromCachedApiV4Async(Supplier supplier, int representativeId, IList<string> statuses)
    {
        var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

        // Same shape as the outstanding-documents call, against the unapplied-documents route.
        var content = await (await CallWpEndpointAsync(async () =>
            await endpoint.GetRepresentativeUnappliedDocumentsCompressed(representativeId, statuses)).ConfigureAwait(false)).Content.ReadAsStreamAsync();

        var ordersFromJson = _gzip.UnzipAndDeserialize<WpOrdersContainer>(content);

        return ordersFromJson == null ? new List<WpOrder>() : ordersFromJson.Orders;
    }
    
    public async Task<IList<WpOrder>> GetCustomerOutstandingDocumentsFromCachedApiV4Async(Supplier supplier, int customerId, IList<string> statuses)
    {
        var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);

        // Keyed by customer rather than representative; otherwise identical, including the
        // null-to-empty-list result.
        var content = await (await CallWpEndpointAsync(async () =>
            await endpoint.GetCustomerOutstandingDocumentsCompressed(customerId, statuses)).ConfigureAwait(false)).Content.ReadAsStreamAsync();

        var ordersFromJson = _gzip.UnzipAndDeserialize<WpOrdersContainer>(content);

        return ordersFromJson == null ? new List<WpOrder>() : ordersFromJson.Orders;
    }

    #endregion
}
