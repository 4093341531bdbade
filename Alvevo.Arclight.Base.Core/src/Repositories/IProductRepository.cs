using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    /// <summary>
    /// use to fetch and access product list and category list.
    /// </summary>
    public interface IProductRepository
    {
        /// <summary>
        /// Fetch all categories and cache it
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="isForced">If it is forced, this will override the elapsed time</param>
        /// <returns></returns>
        Task<IList<WpCategory>> FetchAndCacheCategoriesAsync(Supplier supplier, bool isForced = false);

        /// <summary>
        /// Use this to fetch all B2B products AND THEN populate it in parent products
        /// </summary>
        /// <param name="supplier"></param>
        /// <returns></returns>
        Task<IList<ProductSummary>> FetchProductSummariesAsync(Supplier supplier);

        /// <summary>
        /// Get list of categories
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="filterText">Will filter categories by name if filterText is given</param>
        /// <returns>if filterText is given, return filtered </returns>
        IList<WpCategory> GetCategories(Supplier supplier, string filterText = null);

        /// <summary>
        /// Get all categories by ids, which are inactive or active. Use this carefully since changes to it could break things downstream
        /// </summary>
        /// <param name="supplier"></param>
        /// <returns></returns>
        IList<WpCategory> GetCategories(Supplier supplier, IList<int> ids);

        /// <summary>
        /// Get sub categories of given category Id by type
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="user"></param>
        /// <param name="parentCategoryId"></param>
        /// <param name="filterText"></param>
        /// <param name="includeChildCategories">If true, also include categories in to retrieved mddel</param>
        /// <param name="enableFrequentlyPurchasedProducts"></param>
        /// <returns></returns>
        IList<WpCategory> GetVisibleCategories(Supplier supplier, WpUser user, int parentCategoryId, string filterText = null, bool includeChildCategories = false, bool enableFrequentlyPurchasedProducts = false);

        /// <summary>
        /// Get reward category id from visible categories
        /// </summary>
        /// <param name="supplier"></param>
        int? GetRewardCategoryId(Supplier supplier);

        /// <summary>
        /// Get list of products
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="categoryId"></param>
        /// <param name="filterText">Will filter products by name or sku if filterText is given</param>
        /// <param name="includeChildCategories">Include child categories to query, default is false</param>
        /// <param name="excludeHiddenProducts">Will filter out variation or product that is hidden</param>
        /// <param name="toFilterByBarcode">Will filter barcode from given filter text, used only if filterText is provided</param>
        /// <param name="toFilterByDescription">Will filter description from given filter text, used only if filterText is provided</param>
        /// <param name="toFilterByName">Will filter name from given filter text, used only if filterText is provided</param>
        /// <param name="toFilterBySku">Will filter sku from given filter text, used only if filterText is provided</param>
        /// <param name="frequentlyPurchaseCustomerId"></param>
        /// <param name="toFilterByMultipleSkusFromSerialNumber">Will filter sku in set [product.sku] from given filter text</param>
        /// <param name="productSkusFilterBySerialNumber">Used to filter products based on sku from serial number</param>
        /// <returns></returns>
        IList<WpProduct> GetProducts(
            Supplier supplier,
            int? categoryId = null,
            string filterText = null,
            bool includeChildCategories = false,
            bool excludeHiddenProducts = false,
            bool toFilterByBarcode = true,
            bool toFilterByDescription = true,
            bool toFilterByName = true,
            bool toFilterBySku = true,
            int? frequentlyPurchaseCustomerId = null,
            bool toFilterByMultipleSkusFromSerialNumber = false,
            IEnumerable<string> productSkusFilterBySerialNumber = null);

        /// <summary>
        /// Get list of products
        /// </summary>
        /// <param name="supplier"></param>
        /// <returns></returns>
        IList<WpProduct> GetProducts(
            Supplier supplier,
            int categoryId);

        /// <summary>
        /// Get the search results using the filters as necessary based on Lucene index
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="user"></param>
        /// <param name="searchResults"></param>
        void FilterLuceneProducts(Supplier supplier, WpUser user, IList<LuceneSearchResult> searchResults);

        /// <summary>
        /// Update a list of given products with any additional information (tax included price, stock availability)
        /// Sets the display state id of the product as per the trade agreement, hide if price is zero
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="products"></param>
        /// <param name="shouldFilterProduct"></param>
        /// <param name="tradeAgreementValidationModel"></param>
        /// <param name="notVisibleProductIds"></param>
        void UpdateProductsInformation(Supplier supplier, IList<WpProduct> products, bool shouldFilterProduct = true, TradeAgreementValidationModel tradeAgreementValidationModel = null, IList<int> notVisibleProductIds = null);

        /// <summary>
        /// Update a list of given products with just the visibility
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="products"></param>
        /// <param name="tradeAgreementValidationModel"></param>
        void UpdateProductsInformationFilterOnlyVisibilities(Supplier supplier, IList<WpProduct> products, TradeAgreementValidationModel tradeAgreementValidationModel = null);

        /// <summary>
        /// Update purchase limit of products
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="products"></param>
        void UpdateProductsPurchaseLimit(Supplier supplier, IList<WpProduct> products);

        /// <summary>
        /// Get given product by product ids
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="ids"></param>
        /// <param name="isInformationUpdateEnabled"></param>
        /// <param name="notVisibleProductIds"></param>
        /// <returns></returns>
        IList<WpProduct> GetProducts(Supplier supplier, IList<int> ids, bool isInformationUpdateEnabled = true, IList<int> notVisibleProductIds = null);

        /// <summary>
        /// Get given product by product ids and product group in tags
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="productIds"></param>
        /// <param name="productGroups"></param>
        /// <returns></returns>
        IList<WpProduct> GetProductsByProductIdsAndProductGroups(Supplier supplier, IList<int> productIds, IList<string> productGroups);

        /// <summary>
        /// Get given product by product ids
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="ids"></param>
        /// <param name="priceCheckItemViewModels"></param>
        /// <returns></returns>
        IList<PriceCheckItemViewModel> GetProductsByProductIdsAndProductGroups(Supplier supplier, IList<int> ids, IList<PriceCheckItemViewModel> priceCheckItemViewModels);

        /// <summary>
        /// Get specific product by productId
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="productId"></param>
        /// <returns></returns>
        WpProduct GetProduct(Supplier supplier, int? productId, TradeAgreementValidationModel tradeAgreementValidationModel = null);

        /// <summary>
        /// Get specific product by SKU or variation SKU
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="sku"></param>
        /// <param name="shouldAnnotateAdditionaInformation"></param>
        /// <returns></returns>
        WpProduct GetProductBySkuOrVariationSku(Supplier supplier, string sku, bool shouldAnnotateAdditionaInformation = false);

        /// <summary>
        /// Get products by tag id
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="tagId"></param>
        /// <returns></returns>
        IList<WpProduct> GetProductsByTagId(Supplier supplier, int tagId);

        /// <summary>
        /// Get specific product by product group(tag)
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="productGroup"></param>
        /// <param name="tradeAgreementValidationModel"></param>
        /// <param name="isInformationUpdateEnabled"></param>
        /// <returns></returns>
        IList<WpProduct> GetProductsByProductGroup(Supplier supplier, string productGroup, TradeAgreementValidationModel tradeAgreementValidationModel = null, bool isInformationUpdateEnabled = true);

        /// <summary>
        /// Get Must Sell products
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="customerId"></param>
        /// <param name="filterText"></param>
        /// <returns></returns>
        IList<WpProduct> GetMustSellProducts(
            Supplier supplier,
            int? customerId,
            string filterText = null);

        /// <summary>
        /// Fetch and cache must sell products
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        Task FetchAndCacheMustSellProductsAsync(Supplier supplier, WpUser user);

        /// <summary>
        /// Fetch and cache must sell products
        /// </summary>
        /// <returns></returns>
        Task<IList<WpProduct>> FetchAndCacheMustSellProductsAsync(Supplier supplier, WpUser user, IList<WpProduct> currentMustSellProducts);

        /// <summary>
        /// Get latest products from server using product ids
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="productIds"></param>
        /// <returns></returns>
        Task<IList<WpProduct>> FetchAndCacheProductsAsync(Supplier supplier, IEnumerable<int> productIds);

        /// <summary>
        /// Get latest products from JP server using products ids and the JP products.
        /// This method leverages to cache JP results to reduce the cost of
        /// calling JP GetWpProductAsync repeatedly over and over again.
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="productIds"></param>
        /// <param name="jpProducts"></param>
        /// <returns></returns>
        Task<IList<WpProduct>> FetchAndCacheProductsFromJpAsync(Supplier supplier, IEnumerable<int> productIds, IList<WpProduct> jpProducts);

        /// <summary>
        /// Get latest products from server using product ids
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="productIds"></param>
        /// <param name="existingProducts"></param>
        /// <returns></returns>
        Task<IList<WpProduct>> FetchAndCacheProductsAsync(Supplier supplier, IEnumerable<int> productIds, IList<WpProduct> existingProducts);

        /// <summary>
        /// Get latest products from server
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="isForced">If it is forced, this will override the elapsed time</param>
        /// <returns></returns>
        Task<IList<WpProduct>> FetchAndCacheProductsAsync(Supplier supplier, bool isForced = false);

        /// <summary>
        /// Get latest products from server from cached pagination api v4
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="updatedAtMin"></param>
        /// <param name="isForced">If it is forced, this will override the elapsed time</param>
        Task<IList<WpProduct>> FetchAndCacheProductFromCachedPaginationApiV4Async(Supplier supplier, DateTime updatedAtMin, bool isForced = false);

        /// <summary>
        /// Get Frequently Purchased products
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="customerId"></param>
        /// <param name="filterText"></param>
        /// <returns></returns>
        IList<WpProduct> GetFrequentlyPurchasedProducts(
            Supplier supplier,
            int? customerId,
            string filterText = null);

        /// <summary>
        /// Fetch and Cache the products that are in category specified, Pagination API v3 
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="categoryId"></param>
        /// <param name="currentData"></param>
        /// <returns></returns>
        Task<IList<WpProduct>> FetchAndCacheProductsInCategoryAsync(Supplier supplier, int categoryId, IList<WpProduct> currentData);

        /// <summary>
        /// Fetch and Cache the products that are in category specified
        /// </summary>
        /// <param name="supplier"></param>
        /// <returns></returns>
        Task<IList<WpProduct>> FetchAndCacheProductsInCategoryAsync(Supplier supplier, int categoryId);

        /// <summary>
        /// Fetch and Cache Frequently purchased products
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="customerId"></param>
        /// <param name="debtorCode"></param>
        /// <param name="minimumFrequentlyPurchasedProductsTimes"></param>
        /// <param name="fromDate"></param>
        /// <param name="isForced">If it is forced, this will override the elapsed time</param>
        /// <returns></returns>
        Task FetchAndCacheFrequentlyPurchasedProductsAsync(Supplier supplier, int? customerId, string debtorCode, int minimumFrequentlyPurchasedProductsTimes, DateTime fromDate, bool isForced = false);

        /// <summary>
        /// Fetch and Cache Frequently purchased products
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="customerId"></param>
        /// <param name="debtorCode"></param>
        /// <param name="minimumFrequentlyPurchasedProductsTimes"></param>
        /// <param name="fromDate"></param>
        /// <param name="currentData"></param>
        /// <returns></returns>
        Task<IList<WpProduct>> FetchAndCacheFrequentlyPurchasedProductsAsync(Supplier supplier, int? customerId, string debtorCode, int minimumFrequentlyPurchasedProductsTimes, DateTime fromDate, IList<WpProduct> currentData);

        /// <summary>
        /// Fetch and cache frequntly purchased products from price history using latest update_time_key
        /// </summary>
        /// <returns></returns>
        void PopulatePriceHistoryItemsAndCacheFrequentlyPurchasedProducts(Supplier supplier, IList<WpPriceHistoryItem> priceHistoryItems, int minimumFrequentlyPurchasedProductsTimes);

        /// <summary>
        /// Get latest products from server using search endpoint
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="searchKeyword"></param>
        /// <returns></returns>
        Task<IList<WpProduct>> FetchAndCacheProductsUsingSearchAsync(Supplier supplier, string searchKeyword);

        /// <summary>
        /// Get latest products from server using given data
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="searchKeyword"></param>
        /// <param name="currentData"></param>
        /// <returns></returns>
        Task<IList<WpProduct>> FetchAndCacheProductsUsingSearchAsync(Supplier supplier, string searchKeyword, IList<WpProduct> currentData);

        /// <summary>
        /// Fetch product using Barcode from API
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="barcode"></param>
        /// <returns></returns>
        Task<IList<WpProduct>> FetchAndCacheProductUsingBarcodeAsync(Supplier supplier, string barcode);

        /// <summary>
        /// Get products by SKU, double checking from API if no products was found from DB
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="sku"></param>
        /// <param name="shouldFilterProducts"></param>
        /// <returns></returns>
        IList<WpProduct> GetProductsBySku(Supplier supplier, string sku, bool shouldFilterProducts);

        /// <summary>
        /// Get products by barcode, searching based on SKU right away and searching barcode in variation
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="barcode"></param>
        /// <param name="shouldFilterProducts"></param>
        /// <returns></returns>
        IList<WpProduct> GetProductsByBarcode(Supplier supplier, string barcode, bool shouldFilterProducts);

        /// <summary>
        /// Get products by barcode or SKU, check if the input is SKU first then barcode
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="input"></param>
        /// <param name="shouldFilterProducts"></param>
        /// <returns></returns>
        IList<WpProduct> GetProductsByBarcodeOrSku(Supplier supplier, string input, bool shouldFilterProducts = false);

        /// <summary>
        /// Get raw products by search text
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="searchText"></param>
        /// <returns></returns>
        IList<WpProduct> GetRawProductsBySearchText(Supplier supplier, string searchText);

        /// <summary>
        /// Update product inventory in local database based on add event
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="branchId"></param>
        /// <param name="stockCountEventItems"></param>
        void UpdateProductInventoryInLocalDatabase(Supplier supplier, int branchId, IList<WpStockCountEventItem> stockCountEventItems);

        /// <summary>
        /// Update product inventory in local database based on order
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="order"></param>
        void UpdateProductInventoryInLocalDatabase(Supplier supplier, WpOrder order);

        /// <summary>
        /// Update product inventory state in local database based on product received quantity in order
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="order"></param>
        void UpdateProductInventoryInLocalDatabaseBasedOnReceivedQuantity(Supplier supplier, WpOrder order);

        /// <summary>
        /// Reload products inside orders
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="orders"></param>
        /// <returns></returns>
        Task ReloadProductsInOrderAsync(Supplier supplier, IEnumerable<WpOrder> orders);

        /// <summary>
        /// Filter products by supplier codes
        /// </summary>
        /// <param name="supplierCodes"></param>
        /// <param name="originalList"></param>
        /// <returns></returns>
        IList<WpProduct> FilterBasedOnSupplierCode(IList<string> supplierCodes, IList<WpProduct> originalList);

        /// <summary>
        /// Fetch and cache products by sku
        /// </summary>
        /// /// <param name="supplier"></param>
        /// <param name="skus"></param>
        /// <returns></returns>
        Task<IList<WpProduct>> FetchAndCacheProductsBySkusAsync(Supplier supplier, IEnumerable<string> skus);

        /// <summary>
        /// Fetch and Cache Product License Type
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="isForced">If it is forced, this will override the elapsed time</param>
        /// <returns></returns>
        Task<IList<ProductLicenseTypeModel>> FetchAndCacheProductLicenseTypeAsync(Supplier supplier, bool isForced = false);

        /// <summary>
        /// Create product license
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="selectedUser"></param>
        /// <param name="productLicense"></param>
        /// <returns></returns>
        Task<ProductLicenseModel> PostCreateProductLicenseAsync(Supplier supplier, WpUser selectedUser, ProductLicenseModel productLicense);

        /// <summary>
        /// Update product license
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="selectedUser"></param>
        /// <param name="productLicenseId"></param>
        /// <param name="productLicense"></param>
        /// <returns></returns>
        Task<ProductLicenseModel> PostUpdateProductLicenseAsync(Supplier supplier, WpUser selectedUser, int productLicenseId, ProductLicenseModel productLicense);

        /// <summary>
        /// Delete product license
        /// </summary>
        /// <param name="supplier"></param>
        /// <param name="selectedUser"></param>
        /// <param name="productLicenseId"></param>
        /// <returns></returns>
        Task DeleteProductLicenseAsync(Supplier supplier, WpUser selectedUser, int productLicenseId);
    }
};
