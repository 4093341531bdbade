/*
 * Runs the offline data downloads for a supplier. Each public method wraps one group of repository
 * fetch-and-cache calls in a named DownloadTask. The task moves from Downloading through rising
 * Progress values to Completed, or to Error with the exception message. Exceptions raised inside
 * each try block are reported on the task and not rethrown. Several methods choose between two
 * fetch paths using cloud settings (pagination flags, journey plan version) or whether the app is
 * direct or white-label, and most fetches are scoped to the current session user's Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using FFImageLoading;
using FFImageLoading.Extensions;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class DownloadService : IDownloadService
    {
        private readonly ISessionService _session;
        private readonly ISettingsService _settings;
        private readonly IImageService _imageService;
        private readonly IAppConfigurationService _appConfiguration;
        private readonly IProductRepository _productRepository;
        private readonly IUserRepository _userRepository;
        private readonly IBranchRepository _branchRepository;
        private readonly IPersonalizedCatalogRepository _personalizedCatalogRepository;
        private readonly IOrderRepository _orderRepository;
        private readonly IPostRepository _postRepository;
        private readonly IJourneyPlanRepository _journeyPlanRepository;
        private readonly ILuceneSearchService _luceneService;

        public DownloadService(ISessionService session,
            ISettingsService settings, 
            IImageService imageService,
            IAppConfigurationService appConfiguration,
            IProductRepository productRepository,
            IUserRepository userRepository,
            IBranchRepository branchRepository,
            IPersonalizedCatalogRepository personalizedCatalogRepository,
            IOrderRepository orderRepository,
            IPostRepository postRepository,
            ILuceneSearchService luceneSearchService,
            IJourneyPlanRepository journeyPlanRepository)
        {
            _session = session;
            _settings = settings;
            _imageService = imageService;
            _appConfiguration = appConfiguration;
            _productRepository = productRepository;
            _userRepository = userRepository;
            _branchRepository = branchRepository;
            _personalizedCatalogRepository = personalizedCatalogRepository;
            _orderRepository = orderRepository;
            _postRepository = postRepository;
            _journeyPlanRepository = journeyPlanRepository;
            _luceneService = luceneSearchService;
        }

        /// <summary>
        /// Runs the two downloads one after the other. Each catches its own exceptions, so the
        /// price history download still runs after a failed product download.
        /// </summary>
        public async Task DownloadBothCatalogProductsAndPriceHistoryAsync(Supplier supplier, DateTime startDate, DateTime endDate)
        {
            await DownloadCatalogProductsAsync(supplier);
            await DownloadCatalogPriceHistoryAsync(supplier, startDate, endDate);
        }

        /// <summary>
        /// Fetches, in order, categories, branches, price book, product and category visibilities,
        /// trade agreements and then products. Progress rises by 0.1 after each group. The product
        /// list may then feed the advanced search index and image preloading.
        /// </summary>
        public async Task DownloadCatalogProductsAsync(Supplier supplier)
        {
            var downloadProductsTask = new DownloadTask("Products");

            downloadProductsTask.Downloading(AppResource.Downloading);
            downloadProductsTask.Progress = 0.1f;

            // Set before the first fetch and cleared both at the end of the success path and in
            // the catch block, so it is raised only while this method runs.
            _luceneService.IsDownloadingAndIndexingProductsForAdvanceSearch = true;

            try
            {
                await _productRepository.FetchAndCacheCategoriesAsync(supplier, true);
                downloadProductsTask.Progress = 0.2f;

                await _branchRepository.FetchAndCacheBranchesAsync(supplier, true);
                downloadProductsTask.Progress = 0.3f;

                await _personalizedCatalogRepository.FetchAndCachePriceBookAsync(supplier, true);
                downloadProductsTask.Progress = 0.4f;

                await _personalizedCatalogRepository.FetchAndCacheProductVisibilitiesAsync(supplier, true);
                await _personalizedCatalogRepository.FetchAndCacheCategoryVisibilitiesAsync(supplier, true);
                downloadProductsTask.Progress = 0.5f;

                await _personalizedCatalogRepository.FetchAndCacheProductTradeAgreementsAsync(supplier, true);
                downloadProductsTask.Progress = 0.6f;

                IList<WpProduct> products = null;

                // With pagination off, the full product list is fetched in one call. Otherwise the
                // paginated endpoint is called with updatedAtMin left at its default value.
                if (!_settings.CloudSettings.Product.FetchProductWithPagination)
                    products = await _productRepository.FetchAndCacheProductsAsync(supplier, true);
                else
                    products = await _productRepository.FetchAndCacheProductFromCachedPaginationApiV4Async(supplier, updatedAtMin: default);

                downloadProductsTask.Progress = 0.7f;

                // The index is updated only when products came back and the site catalog lists at
                // least one advanced search field. If any settings object in the ?. chain is null,
                // the comparison with false is false, so indexing is skipped.
                if (!products.IsNullOrEmpty() &&
                    _settings.CloudSettings?.Site?.Catalog?.ProductAdvancedSearchFields?.IsNullOrEmpty() == false)
                {
                    // The analyzer is initialized from the supplier subdomain on the first
                    // download that needs it and reused by later downloads.
                    if (_luceneService.WhitespaceAnalyzer == null)
                        _luceneService.InitializeWhitespaceAnalyzer(supplier.Subdomain);
                    _luceneService.UpdateAdvanceSearchIndexAsync(supplier, products);
                }

                // Preloading loads category thumbnails first, then each product's small thumbnail,
                // and skips blank URLs. Preload() fetches an image without displaying it.
                if (_settings.CloudSettings.SettingsCatalog.PreloadProductImages == true)
                {
                    foreach (WpCategory category in _productRepository.GetCategories(supplier))
                    {
                        var smallImageUrl = category.SmallImageUrl;
                        if (!string.IsNullOrWhiteSpace(smallImageUrl))
                            _imageService.LoadUrl(smallImageUrl).Preload();
                    }

                    downloadProductsTask.Progress = 0.9f;

                    foreach (WpProduct product in _productRepository.GetProducts(supplier))
                    {
                        var smallImageUrl = product.GetSmallThumbnailImageUrl();
                        if (!string.IsNullOrWhiteSpace(smallImageUrl))
                            _imageService.LoadUrl(smallImageUrl).Preload();
                    }
                }

                downloadProductsTask.Progress = 1;
                // Reached only after every step above, including indexing and preloading, has
                // finished without an exception. A failure anywhere leaves the session flag
                // untouched.
                _session.SetIsTradeAgreementDownloaded(true);
                downloadProductsTask.Completed();

                _luceneService.IsDownloadingAndIndexingProductsForAdvanceSearch = false;
            }
            catch (Exception ex)
            {
                // Only the message reaches the task. The search flag is cleared here too, so an
                // error does not leave it set.
                downloadProductsTask.Error(ex.Message);
                _luceneService.IsDownloadingAndIndexingProductsForAdvanceSearch = false;
            }
        }

        /// <summary>
        /// Fetches price history items for the date range. It then passes them to the product
        /// repository together with the FrequentlyPurchasedProductsTimes setting, which the
        /// repository uses to populate and cache frequently purchased products.
        /// </summary>
        public async Task DownloadCatalogPriceHistoryAsync(Supplier supplier, DateTime startDate, DateTime endDate)
        {
            var downloadPriceHistoryTask = new DownloadTask("Price History");
            downloadPriceHistoryTask.Downloading(AppResource.Downloading);
            downloadPriceHistoryTask.Progress = 0.1f;
            try
            {
                var priceHistoryItems = await _orderRepository.FetchAndCachePriceHistoryAsync(supplier, startDate:startDate, endDate:endDate);
                downloadPriceHistoryTask.Progress = 0.5f;

                // This setting value is passed as the count argument to the repository call below.
                int productsCount = _settings.CloudSettings.SettingsCatalog.FrequentlyPurchasedProductsTimes;
                _productRepository.PopulatePriceHistoryItemsAndCacheFrequentlyPurchasedProducts(supplier, priceHistoryItems, productsCount);
                downloadPriceHistoryTask.Progress = 1;
                downloadPriceHistoryTask.Completed();
            }
            catch (Exception ex)
            {
                downloadPriceHistoryTask.Error(ex.Message);
            }
        }

        /// <summary>
        /// Refreshes only the price book, without the rest of the catalog chain run by
        /// DownloadCatalogProductsAsync.
        /// </summary>
        public async Task DownloadCatalogPriceBookAsync(Supplier supplier)
        {
            var downloadProductsTask = new DownloadTask("Price Book");
            downloadProductsTask.Downloading(AppResource.Downloading);
            downloadProductsTask.Progress = 0.1f;
            try
            {
                await _personalizedCatalogRepository.FetchAndCachePriceBookAsync(supplier, true);

                downloadProductsTask.Progress = 0.7f;

                downloadProductsTask.Progress = 1;
                downloadProductsTask.Completed();
            }
            catch (Exception ex)
            {
                downloadProductsTask.Error(ex.Message);
            }
        }

        /// <summary>
        /// Fetches the representative's customers for the current session user. The only difference
        /// between the two paths is the updatedAtMin argument passed on the paginated path.
        /// </summary>
        public async Task DownloadCustomersInformationAsync(Supplier supplier)
        {
            var downloadCustomersTask = new DownloadTask("Customers Information");
            // Read before the try block, outside the error reporting below.
            var customersPaginationV2Enable = _settings.CloudSettings.Users.FetchUsersWithPagination;

            downloadCustomersTask.Downloading(AppResource.Downloading);
            downloadCustomersTask.Progress = 0.1f;

            try
            {
                if (!customersPaginationV2Enable)
                {
                    await _userRepository.FetchAndCacheRepresentativeUsersAsync(supplier,  _session.CurrentUser.Id);
                }
                else
                {
                    await _userRepository.FetchAndCacheRepresentativeUsersAsync(supplier, _session.CurrentUser.Id, updatedAtMin: default);
                }
                downloadCustomersTask.Progress = 0.7f;

                downloadCustomersTask.Progress = 1;
                downloadCustomersTask.Completed();
            }
            catch (Exception ex)
            {
                downloadCustomersTask.Error(ex.Message);
            }
        }

        /// <summary>
        /// Direct and white-label apps fetch ageing posts for the current user in external mode.
        /// Other apps fetch all posts in internal mode.
        /// </summary>
        public async Task DownloadCustomersAgeingAsync(Supplier supplier)
        {
            var downloadAgeingTask = new DownloadTask("Ageing");
            downloadAgeingTask.Downloading(AppResource.Downloading);
            downloadAgeingTask.Progress = 0.1f;
            try
            {
                if (_appConfiguration.IsDirectOrWhiteLabel)
                    await _postRepository.FetchAndCachePostsAsync(supplier, DetailsMode.AgeingReportExternal, 
                        _session.CurrentUser.Id);
                else
                    await _postRepository.FetchAndCacheAllPostsAsync(supplier, DetailsMode.AgeingReportInternal);
                
                downloadAgeingTask.Progress = 1;
                downloadAgeingTask.Completed();
            }
            catch (Exception ex)
            {
                downloadAgeingTask.Error(ex.Message);
            }
        }

        /// <summary>
        /// For direct and white-label apps, customer orders in the date range are fetched first.
        /// Representative orders for the same range are then fetched in every app, by either the
        /// plain or the paginated endpoint.
        /// </summary>
        public async Task DownloadAllDocumentsAsync(Supplier supplier, DateTime startDate, DateTime endDate)
        {
            var downloadPriceHistoryTask = new DownloadTask("All Documents");
            var isOrderPaginationEnable = _settings.CloudSettings.Ordering.FetchOrdersWithPagination;

            downloadPriceHistoryTask.Downloading(AppResource.Downloading);
            downloadPriceHistoryTask.Progress = 0.1f;

            try
            {
                if (_appConfiguration.IsDirectOrWhiteLabel)
                {
                    await _orderRepository.FetchAndCacheCustomerOrdersByDateFromCachedApiV4Async(supplier,
                        _session.CurrentUser.Id, startDate, endDate);
                }

                if (!isOrderPaginationEnable)
                {
                    downloadPriceHistoryTask.Progress = 0.2f;
                    downloadPriceHistoryTask.Progress = 0.3f;
                    await _orderRepository.FetchAndCacheRepresentativeOrdersByDateFromCachedApiV4Async(supplier, 
                        _session.CurrentUser.Id, startDate, endDate);
                }
                else
                {
                    downloadPriceHistoryTask.Progress = 0.2f;
                    downloadPriceHistoryTask.Progress = 0.3f;
                    // The paginated call differs from the plain one only by the extra updatedAtMin
                    // argument, which is left at its default.
                    await _orderRepository.FetchAndCacheRepresentativeOrdersByDateFromCachedPaginationApiV4Async(supplier, 
                        _session.CurrentUser.Id, startDate, endDate, updatedAtMin: default);
                }
                downloadPriceHistoryTask.Progress = 0.5f;

                downloadPriceHistoryTask.Progress = 1;
                downloadPriceHistoryTask.Completed();
            }
            catch (Exception ex)
            {
                downloadPriceHistoryTask.Error(ex.Message);
            }
        }

        /// <summary>
        /// Direct and white-label apps fetch the current user's outstanding invoices and unapplied
        /// credit notes as a customer. Other apps fetch the representative versions and also the
        /// latest payment-related orders.
        /// </summary>
        public async Task DownloadOutstandingDocumentsAsync(Supplier supplier)
        {
            var downloadAgeingTask = new DownloadTask("Outstanding Documents");
            
            downloadAgeingTask.Downloading(AppResource.Downloading);
            downloadAgeingTask.Progress = 0.1f;
            try
            {
                if (_appConfiguration.IsDirectOrWhiteLabel)
                {
                    await _orderRepository.FetchAndCacheCustomerOutstandingInvoicesFromCachedApiV4Async(supplier,
                        _session.CurrentUser.Id);
                    downloadAgeingTask.Progress = 0.5f;

                    await _orderRepository.FetchAndCacheCustomerUnappliedCreditNotesFromCachedApiV4Async(supplier,
                        _session.CurrentUser.Id);
                    downloadAgeingTask.Progress = 0.8f;
                }
                else
                {
                    await _orderRepository.FetchAndCacheRepresentativeOutstandingInvoicesFromCachedApiV4Async(supplier, _session.CurrentUser.Id);
                    downloadAgeingTask.Progress = 0.5f;

                    await _orderRepository.FetchAndCacheRepresentativeUnappliedCreditNotesFromCachedApiV4Async(supplier, _session.CurrentUser.Id);
                    downloadAgeingTask.Progress = 0.8f;

                    // Unlike the calls above, this one receives the whole CurrentUser object
                    // rather than its Id.
                    await _orderRepository.FetchAndCacheLatestPaymentRelatedOrdersAsync(supplier,
                        _session.CurrentUser);
                }
                downloadAgeingTask.Progress = 1;
                downloadAgeingTask.Completed();
            }
            catch (Exception ex)
            {
                downloadAgeingTask.Error(ex.Message);
            }
        }

        /// <summary>
        /// Builds one date per day from startDate to endDate inclusive. It then fetches either
        /// journey plan tasks and rules (version 2) or the users to visit on those days.
        /// </summary>
        public async Task DownloadJourneyPlanAsync(Supplier supplier, DateTime startDate, DateTime endDate)
        {
            var downloadAgeingTask = new DownloadTask("Journey Plan");

            downloadAgeingTask.Downloading(AppResource.Downloading);
            downloadAgeingTask.Progress = 0.1f;

            try
            {
                // The cast truncates toward zero. For example, a start at midnight and an end two
                // days later at midnight give TotalDays 2 and a dayCount of 3. An end earlier than
                // the start by more than a day makes the count negative, so Enumerable.Range
                // throws and the catch block reports the error on the task.
                var dayCount = (int)(endDate - startDate).TotalDays + 1;
                var visitDays = Enumerable.Range(0, dayCount).Select(days => startDate.AddDays(days)).ToList();
                
                if(_settings.CloudSettings.SettingsJourneyPlan.Version2)
                    await _journeyPlanRepository.FetchAndCacheJourneyPlanTasksAndRulesAsync(
                        supplier, _session.CurrentUser.Id, visitDays);
                else
                    await _userRepository.FetchAndCacheRepresentativeUsersToVisitAsync(
                        supplier, _session.CurrentUser.Id, visitDays);

                downloadAgeingTask.Progress = 1;
                downloadAgeingTask.Completed();
            }
            catch (Exception ex)
            {
                downloadAgeingTask.Error(ex.Message);
            }
        }
    }
}
