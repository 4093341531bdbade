/*
 * Serves as the local data layer for one supplier's categories and products. Read methods build
 * LiteDB queries against the supplier's subdomain database, then filter the results for the
 * session's selected customer and write prices onto them in place. Fetch-and-cache methods pull
 * data from the fetch service, have the integrity service annotate it against the stored
 * categories, and write it back with ReplaceAll, ReplaceBulk or Upsert, several of them behind the
 * cooldown service. A trade agreement setting switches visibility, pricing and must-sell logic
 * between two service generations. Per-customer product collections, order-driven stock changes
 * and product license calls that keep the session's customer in step complete the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Force.DeepCloner;
using DynamicData;
using LiteDB;
using Humanizer;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.SharedLibrary.Services;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    /// <summary>
    /// Each public method takes the Supplier explicitly, and its Subdomain selects the database.
    /// The selected customer, the trade agreement validation model and online state come from
    /// injected services instead, so the same call can give different prices and visibility
    /// depending on session state at the moment it runs.
    /// </summary>
    public class ProductRepository : IProductRepository
    {
        private const int ProductIndex = 0;

        private readonly IDatabaseService _database;
        private readonly IFetchService _fetch;
        private readonly IProductIntegrityService _productIntegrity;
        private readonly IPersonalizedCatalogService _personalizedCatalog;
        private readonly ISessionService _session;
        private readonly ICooldownService _cooldown;
        private readonly ISettingsService _settings;
        private readonly ITaxService _tax;
        private readonly IPersonalizedCatalogRepository _personalizedCatalogRepository;
        private readonly IMemoryCacheService _memoryCache;
        /// <summary>
        /// The unsuffixed trade agreement and catalog services back the path taken when the site's
        /// trade agreement setting is off, and the V2 services are chosen when it is on. Category
        /// visibility and purchase limits use the unsuffixed services in both modes.
        /// </summary>
        private readonly ITradeAgreementService _tradeAgreement;
        private readonly ICatalogService _catalogService;
        private readonly IUserRepository _user;
        private readonly IPersonalizedCatalogV2Service _personalizedCatalogV2;
        private readonly ITradeAgreementV2Service _tradeAgreementV2;
        public ProductRepository(IDatabaseService database, IFetchService fetch, IProductIntegrityService productIntegrity, IPersonalizedCatalogService personalizedCatalog, ISessionService session, ICooldownService cooldown, ISettingsService settings, ITaxService tax, IPersonalizedCatalogRepository personalizedCatalogRepository, IMemoryCacheService memoryCache, ITradeAgreementService tradeAgreement, ICatalogService catalogService, IUserRepository userRepository, IPersonalizedCatalogV2Service personalizedCatalogV2, ITradeAgreementV2Service tradeAgreementV2Service)
        {
            _database = database;
            _fetch = fetch;
            _productIntegrity = productIntegrity;
            _personalizedCatalog = personalizedCatalog;
            _session = session;
            _cooldown = cooldown;
            _settings = settings;
            _tax = tax;
            _personalizedCatalogRepository = personalizedCatalogRepository;
            _memoryCache = memoryCache;
            _tradeAgreement = tradeAgreement;
            _catalogService = catalogService;
            _user = userRepository;
            _personalizedCatalogV2 = personalizedCatalogV2;
            _tradeAgreementV2 = tradeAgreementV2Service;
        }

        /// <summary>
        /// Category names that are removed from every visible-category list. The match is an exact,
        /// case-sensitive name comparison through List.Contains, so a category named "rewards" in
        /// lower case would still be shown.
        /// </summary>
        private static readonly IEnumerable<string> HiddenCategories = new List<string>() { "Rewards" };

        #region Categories

        /// <summary>
        /// Each id is wrapped as a BsonValue so that the In clause compares it against the LiteDB
        /// document key. Categories are neither filtered nor sorted here.
        /// </summary>
        public IList<WpCategory> GetCategories(Supplier supplier, IList<int> ids)
        {
            BsonValue[] queryParameters = ids.Select(x => new BsonValue(x)).ToArray();
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            queryBuilder.In("_id", queryParameters);
            return _database.Get<WpCategory>(supplier.Subdomain, queryBuilder.ToQuery());
        }

        /// <summary>
        /// Without filterText this returns every stored category, which is what the memory-cache
        /// loader and the annotation steps rely on. With filterText it keeps categories whose
        /// lowercased name contains the lowercased text, so "FRU" finds "Fruit".
        /// </summary>
        public IList<WpCategory> GetCategories(Supplier supplier, string filterText = null)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            if (!string.IsNullOrWhiteSpace(filterText))
            {
                filterText = filterText.ToLower();
                queryBuilder.Contains(WpCategory.NameLowerExpression, filterText);
            }
            return _database.Get<WpCategory>(supplier.Subdomain, queryBuilder.ToQuery());
        }

        /// <summary>
        /// Queries the database on every call, while GetVisibleCategories below gives the same kind
        /// of result from the memory-cached category list. One difference is that this variant adds
        /// Must Sell at the root even when no user is given.
        /// </summary>
        public IList<WpCategory> GetVisibleCategoriesFromDb(Supplier supplier, WpUser user, int parentCategoryId, string filterText = null, bool includeChildCategories = false, bool enableFrequentlyPurchasedProducts = false)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();

            // Categories flagged IsEmpty are never offered for browsing.
            queryBuilder.Equals("IsEmpty", false);

            if (includeChildCategories)
            {
                // The ANY suffix makes LiteDB test each element of the ancestor array, so with
                // includeChildCategories every descendant at any depth under parentCategoryId
                // matches. Without it, only direct children match.
                queryBuilder.In($"{WpCategory.AncestorIdsExpression} ANY", parentCategoryId);
            }
            else
            {
                queryBuilder.Equals("ParentCategoryId", parentCategoryId);
            }

            if (!string.IsNullOrWhiteSpace(filterText))
            {
                filterText = filterText.ToLower();
                queryBuilder.Contains(WpCategory.NameLowerExpression, filterText);
            }

            var dbCategories = _database.Get<WpCategory>(supplier.Subdomain, queryBuilder.ToQuery());

            // Synthetic categories are added only at the root level (parentCategoryId 0) and only
            // when at least one real category matched. Id -2 is the value GetProducts maps to the
            // per-customer frequently purchased collection. Id -1 is the Must Sell entry.
            if (dbCategories != null && dbCategories.Any() && parentCategoryId == 0)
            {
                if (enableFrequentlyPurchasedProducts)
                {
                    var frequentlyCategory = new WpCategory { Id = -2, Name = "Frequently Purchased", MenuOrder = -2 };
                    dbCategories.Add(frequentlyCategory);
                }
                var mustSellCategory = new WpCategory { Id = -1, Name = "Must Sell", MenuOrder = -1 };
                dbCategories.Add(mustSellCategory);
            }

            var filteredCategories = dbCategories
                .Where(c => !HiddenCategories.Contains(c.Name))
                .ToList();

            // Customer visibility is decided last, after the synthetic and hidden-name handling,
            // so the visibility service also sees the synthetic entries.
            return _personalizedCatalog.FilterCategoryByVisibility(supplier, user, filteredCategories);
        }

        public IList<WpCategory> GetVisibleCategories(Supplier supplier, WpUser user, int parentCategoryId, string filterText = null, bool includeChildCategories = false, bool enableFrequentlyPurchasedProducts = false)
        {
            // DeepClone gives this call its own copy. The filtering and the synthetic categories
            // added below therefore never change the cached list that later calls and
            // FetchAndCacheCategoriesAsync share under the "categories" key.
            IList<WpCategory> dbCategories = _memoryCache.UpdateMemoryFromDb<IList<WpCategory>>("categories", new List<WpCategory>(), () =>
            {
                // The loader reads all categories, because the result is stored under a single
                // "categories" key. The text filter is applied in memory below.
                return GetCategories(supplier);
            }).DeepClone();

            // Drops categories flagged as empty, in the same way as the IsEmpty condition of the
            // database variant.
            dbCategories = dbCategories
                .Where(x => x.IsEmpty != true)
                .ToList();

            if (includeChildCategories)
            {
                // A category whose AncestorIds is null is treated as having no ancestors, so it
                // never matches here.
                dbCategories = dbCategories
                    .Where(x => x.AncestorIds != null && x.AncestorIds.Contains(parentCategoryId))
                    .ToList();
            }
            else
            {
                dbCategories = dbCategories
                    .Where(x => x.ParentCategoryId == parentCategoryId)
                    .ToList();
            }


            if (dbCategories != null && dbCategories.Any() && parentCategoryId == 0)
            {
                if (enableFrequentlyPurchasedProducts)
                {
                    var frequentlyCategory = new WpCategory { Id = -2, Name = "Frequently Purchased", MenuOrder = -2 };
                    dbCategories.Add(frequentlyCategory);
                }
                // Unlike the database variant, Must Sell is added only when a customer is given.
                // This matches GetMustSellProducts, which returns nothing without a customer id.
                if (user != null)
                {
                    var mustSellCategory = new WpCategory { Id = -1, Name = "Must Sell", MenuOrder = -1 };
                    dbCategories.Add(mustSellCategory);
                }
            }

            // Name filtering runs after the synthetic categories are added. At the root, for
            // example, "must" also returns the Must Sell entry, because "must sell" contains it.
            if (!string.IsNullOrWhiteSpace(filterText))
            {
                filterText = filterText.ToLower();
                dbCategories = dbCategories
                    .Where(x => x.Name.ToLower().Contains(filterText))
                    .ToList();
            }

            var filteredCategories = dbCategories
                .Where(c => !HiddenCategories.Contains(c.Name))
                .ToList();

            return _personalizedCatalog.FilterCategoryByVisibility(supplier, user, filteredCategories);
        }

        /// <summary>
        /// Reads all stored categories from the database, not the memory cache. It returns the id
        /// of the first root-level category flagged as a reward, or null when there is none.
        /// </summary>
        public int? GetRewardCategoryId(Supplier supplier)
        {
            IList<WpCategory> categories = GetCategories(supplier);
            return categories?.FirstOrDefault(c => c.IsReward && c.ParentCategoryId == 0)?.Id;
        }

        /// <summary>
        /// Runs under the "categories" cooldown key, passing 30 as the cooldown value and isForced
        /// through to the cooldown service. Inside, the fetched list is annotated, placed in the
        /// memory cache under the key GetVisibleCategories reads, and written over the whole
        /// category collection in the database, so both copies hold the same data.
        /// </summary>
        public async Task<IList<WpCategory>> FetchAndCacheCategoriesAsync(Supplier supplier, bool isForced = false)
        {
            // If the cooldown service does not run the action, this empty list is what the caller
            // gets back.
            IList<WpCategory> fetchedData = new List<WpCategory>();
            await _cooldown.Run(supplier, "categories", async () =>
            {
                fetchedData = await _fetch.GetCategoriesAsync(supplier);

                // Annotation happens before both writes, so the memory cache and the database
                // receive the same annotated objects.
                _productIntegrity.AnnotateCategories(fetchedData);
                _memoryCache.SetObject("categories", fetchedData);
                _database.ReplaceAll(supplier.Subdomain, fetchedData);
            }, 30, isForced);
            return fetchedData;
        }


        #endregion





        #region Products

        /// <summary>
        /// Passes straight through to the fetch service. Nothing is stored locally.
        /// </summary>
        public async Task<IList<ProductSummary>> FetchProductSummariesAsync(Supplier supplier)
        {
            return await _fetch.GetProductSummariesAsync(supplier);
        }

        /// <summary>
        /// Matches a product when its own id or any of its variation ids is in ids. For example,
        /// ids [501], where 501 is a variation of product 500, returns product 500. The result can
        /// therefore hold fewer or different ids than were asked for.
        /// </summary>
        public IList<WpProduct> GetProducts(Supplier supplier, IList<int> ids, bool isInformationUpdateEnabled = true, IList<int> notVisibleProductIds = null)
        {
            BsonValue[] queryParameters = ids.Select(x => new BsonValue(x)).ToArray();
            var queryBuilder = LiteDbQueryBuilder.NewQuery();

            queryBuilder.Or(
                LiteDbQueryBuilder.NewQuery().In("_id", queryParameters).ToQuery(),
                LiteDbQueryBuilder.NewQuery().In($"{WpProduct.VariationsIdExpression} ANY", queryParameters).ToQuery()
            );

            List<WpProduct> productList = _database.Get<WpProduct>(supplier.Subdomain, queryBuilder.ToQuery());

            // With isInformationUpdateEnabled false, the stored objects come back unfiltered and
            // unpriced. When notVisibleProductIds is given, it collects the ids that the V2 filter
            // removes.
            if (isInformationUpdateEnabled)
            {
                UpdateProductsInformation(supplier, productList, true, null, notVisibleProductIds);
            }

            return productList;
        }

        /// <summary>
        /// Loads every stored product and filters in memory, so the cost grows with the whole
        /// catalog. A product matches by id or by product group.
        /// </summary>
        public IList<WpProduct> GetProductsByProductIdsAndProductGroups(Supplier supplier, IList<int> ids, IList<string> productGroups)
        {
            var products = _database.GetAll<WpProduct>(supplier.Subdomain)
                                    .Where(i => IsProductDetailsMatch(i, ids, productGroups)).ToList();

            // UpdateProductsInformation can remove products from this list in place, so the result
            // may be shorter than the number of matches.
            UpdateProductsInformation(supplier, products);

            return products;
        }

        /// <summary>
        /// Expands each price check entry into one entry per stored product whose group contains
        /// the entry's group. Task rule, group and reference price are copied onto each new entry.
        /// The product collection is read once and shared by all entries.
        /// </summary>
        public IList<PriceCheckItemViewModel> GetProductsByProductIdsAndProductGroups(Supplier supplier, IList<int> ids, IList<PriceCheckItemViewModel> priceCheckItemViewModels)
        {
            var priceCheckProducts = new List<PriceCheckItemViewModel>();
            var dbProducts = _database.GetAll<WpProduct>(supplier.Subdomain);

            foreach (var priceCheckItemViewModel in priceCheckItemViewModels)
            {
                var priceCheckProductItems = GetProductForPriceCheck(dbProducts, ids, priceCheckItemViewModel);
                if (!priceCheckProductItems.IsNullOrEmpty())
                {
                    priceCheckProducts.AddRange(priceCheckProductItems);
                }
            }

            // Pricing runs on the product objects themselves, so the returned view models hold the
            // updated objects by reference.
            var products = priceCheckProducts.Select(i => i.Product).ToList();
            UpdateProductsInformation(supplier, products);

            return priceCheckProducts;
        }

        private IList<PriceCheckItemViewModel> GetProductForPriceCheck(IList<WpProduct> dbProducts, IList<int> ids, PriceCheckItemViewModel priceCheckItemViewModel)
        {
            string productGroup = priceCheckItemViewModel.ProductGroup;
            var productList = new List<PriceCheckItemViewModel>();
            // The null-conditional call with == true treats a product that has no group as a
            // non-match instead of throwing.
            foreach (var product in dbProducts.Where(i => i.ProductGroup?.Contains(productGroup) == true).ToList())
            {
                var priceCheckProduct = new PriceCheckItemViewModel()
                {
                    TaskRuleId = priceCheckItemViewModel.TaskRuleId,
                    ProductGroup = priceCheckItemViewModel.ProductGroup,
                    ReferencePrice = priceCheckItemViewModel.ReferencePrice,
                    Product = product
                };
                productList.Add(priceCheckProduct);
            }

            return productList;
        }

        private bool IsProductDetailsMatch(WpProduct product, IList<int> productIds, IList<string> productGroups)
        {
            // Either test on its own is enough. A null list turns its test off, and if both lists
            // are null no product matches.
            var isProductMatchByProductId = productIds != null && productIds.Any(i => product.Id == i);
            var isProductMatchByProductGroup = productGroups != null && productGroups.Any(i => product.ProductGroup?.Contains(i) == true);
            if (isProductMatchByProductId || isProductMatchByProductGroup)
            {
                return true;
            }
            return false;
        }

        private IList<WpProduct> GetProductsBySkus(Supplier supplier, IList<string> skus)
        {
            // Matches the stored Sku field against the values exactly as they are passed, without
            // lowercasing. The matched products are then filtered and priced.
            BsonValue[] queryParameters = skus.Select(x => new BsonValue(x)).ToArray();
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            queryBuilder.In("Sku", queryParameters);
            List<WpProduct> productList = _database.Get<WpProduct>(supplier.Subdomain, queryBuilder.ToQuery());
            UpdateProductsInformation(supplier, productList);
            return productList;
        }

        /// <summary>
        /// Builds one query from optional parts: a category condition, a text match across the
        /// chosen fields, and a hidden-product exclusion. It then reads either the main product
        /// collection or, for categoryId -2, a frequently purchased collection, and finally filters
        /// and prices the result in place.
        /// </summary>
        public IList<WpProduct> GetProducts(Supplier supplier, int? categoryId = null, string filterText = null, bool includeChildCategories = false, bool excludeHiddenProducts = false, bool toFilterByBarcode = true, bool toFilterByDescription = true, bool toFilterByName = true, bool toFilterBySku = true, int? frequentlyPurchaseCustomerId = null, bool toFilterByMultipleSkusFromSerialNumber = false, IEnumerable<string> productSkusFilterBySerialNumber = null)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();

            if (categoryId != null)
            {
                if (includeChildCategories)
                {
                    // With child categories, ids 0 and -2 add no category condition. At the root
                    // (0) every product qualifies, and -2 reads a collection that holds only that
                    // customer's frequently purchased products.
                    if (categoryId != 0 && categoryId != -2)
                    {
                        queryBuilder.In($"{WpProduct.CategoryAncestorIdsExpression} ANY", categoryId.Value);
                    }
                }
                else
                {
                    // Without child categories, the product must list categoryId among its own
                    // category ids.
                    queryBuilder.In($"{WpProduct.CategoryIdsExpression} ANY", categoryId.Value);
                }
            }

            if (!string.IsNullOrWhiteSpace(filterText))
            {
                filterText = filterText.ToLower();

                // Each enabled field adds its own Contains clause, and the clauses are OR'ed, so a
                // match in any one field is enough. For example, "abc" with only name and SKU
                // enabled finds products whose lowercase display name or lowercase SKU contains
                // "abc".
                var orQueryBuilder = new List<BsonExpression>();

                if (toFilterByBarcode)
                {
                    orQueryBuilder.Add(LiteDbQueryBuilder.NewQuery().Contains($"{WpProduct.BarcodesLowerExpression} ANY", filterText).ToQuery());
                }

                if (toFilterByDescription)
                {
                    orQueryBuilder.Add(LiteDbQueryBuilder.NewQuery().Contains("Description", filterText).ToQuery());
                }

                if (toFilterByName)
                {
                    orQueryBuilder.Add(LiteDbQueryBuilder.NewQuery().Contains(WpProduct.ProductDisplayNameLowerExpression, filterText).ToQuery());

                }

                if (toFilterBySku)
                {
                    orQueryBuilder.Add(LiteDbQueryBuilder.NewQuery().Contains(WpProduct.SkuLowerExpression, filterText).ToQuery());
                }

                // Serial-number SKUs widen the same OR group, one lowercased Contains clause per
                // SKU. They are used only when filterText is non-blank, because they are added
                // inside this block.
                if (toFilterByMultipleSkusFromSerialNumber && productSkusFilterBySerialNumber != null)
                {
					foreach (var productSku in productSkusFilterBySerialNumber)
					{
						orQueryBuilder.Add(LiteDbQueryBuilder.NewQuery().Contains(WpProduct.SkuLowerExpression, productSku.ToLower()).ToQuery());
					}
                }

                queryBuilder.Or(orQueryBuilder.ToArray());
            }

            if (excludeHiddenProducts)
            {
                // Hidden products are removed by negating an equality on CatalogVisibility, so
                // products with any other value, or with no value, stay.
                var visibilityQueryBuilder = LiteDbQueryBuilder.NewQuery().Equals("CatalogVisibility", "hidden");
                queryBuilder.Not(visibilityQueryBuilder.ToQuery());
            }

            List<WpProduct> productList;
            // The -2 id produced by the category methods routes the read to the per-customer
            // collection. A null frequentlyPurchaseCustomerId reads the collection named "FPPC"
            // with no suffix.
            if (categoryId != -2)
            {
                productList = _database.Get<WpProduct>(supplier.Subdomain, queryBuilder.ToQuery());
            }
            else
            {
                string collection = GetKeyWithCustomerId("FPPC", frequentlyPurchaseCustomerId);
                productList = _database.Get<WpProduct>(supplier.Subdomain, collection, queryBuilder.ToQuery());
            }
            UpdateProductsInformation(supplier, productList);
            return productList;
        }

        public IList<WpProduct> GetProducts(Supplier supplier, int categoryId)
        {
            // Matches products that list categoryId directly, without filtering or pricing.
            // FetchAndCacheProductsInCategoryAsync therefore gets the stored copies it has to
            // replace.
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            queryBuilder.In($"{WpProduct.CategoryIdsExpression} ANY", categoryId);
            return _database.Get<WpProduct>(supplier.Subdomain, queryBuilder.ToQuery());
        }

        /// <summary>
        /// Variation SKUs are tried before product SKUs, so a SKU used by both a variation and a
        /// product resolves to the variation's parent. A null or empty SKU returns null without
        /// querying.
        /// </summary>
        public WpProduct GetProductBySkuOrVariationSku(Supplier supplier, string sku, bool shouldAnnotateAdditionaInformation = false)
        {
            if (sku.IsNullOrEmpty())
            {
                return null;
            }

            WpProduct product = GetProductByVariationSku(supplier, sku, shouldAnnotateAdditionaInformation);

            if (product == null)
            {
                product = GetProductBySku(supplier, sku, shouldAnnotateAdditionaInformation);
            }

            return product;
        }

        private WpProduct GetProductByVariationSku(Supplier supplier, string variationSku, bool shouldAnnotateAdditionaInformation)
        {
            if (variationSku.IsNullOrEmpty())
            {
                return null;
            }
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            variationSku = variationSku.ToLower();
            // The SKU is lowercased because the comparison runs against the lowercase variation
            // SKU expression. GetOne yields a single product even if several share the SKU.
            queryBuilder.In($"{WpProduct.VariationsSkuLowerExpression} ANY", variationSku);
            WpProduct product = _database.GetOne<WpProduct>(supplier.Subdomain, queryBuilder.ToQuery());
            if (product != null)
            {
                // Purchase limits are annotated only when extra information is requested. The
                // id-based lookups annotate them every time.
                UpdateProductInformation(supplier, product, shouldAnnotateAdditionaInformation);
                if (shouldAnnotateAdditionaInformation)
                {
                    UpdateProductsPurchaseLimit(supplier, new List<WpProduct>() { product });
                }
            }
            return product;
        }

        private WpProduct GetProductBySku(Supplier supplier, string sku, bool shouldAnnotateAdditionaInformation)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            // In with a single value works as an exact, case-insensitive SKU match through the
            // lowercased expression. For example, "ab-1" finds "AB-1" but not "AB-10".
            queryBuilder.In(WpProduct.SkuLowerExpression, sku.ToLower());
            WpProduct product = _database.GetOne<WpProduct>(supplier.Subdomain, queryBuilder.ToQuery());
            if (product != null)
            {
                UpdateProductInformation(supplier, product, shouldAnnotateAdditionaInformation);
                if (shouldAnnotateAdditionaInformation)
                {
                    UpdateProductsPurchaseLimit(supplier, new List<WpProduct>() { product }); ;
                }
            }
            return product;
        }

        /// <summary>
        /// A null id returns null. Variation ids are tried first, so an id that belongs to a
        /// variation yields its parent product. Only when no variation matches is the id read as a
        /// product key.
        /// </summary>
        public WpProduct GetProduct(Supplier supplier, int? productId, TradeAgreementValidationModel tradeAgreementValidationModel = null)
        {
            if (productId == null)
            {
                return null;
            }
            WpProduct product = GetProductByVariationId(supplier, productId.Value, tradeAgreementValidationModel);
            if (product == null)
            {
                product = GetProductByProductId(supplier, productId.Value);
            }
            return product;
        }

        /// <summary>
        /// Any exception from the query or from annotation is printed as debug information and
        /// turned into null. That null makes GetProduct fall back to the product-id lookup.
        /// </summary>
        private WpProduct GetProductByVariationId(Supplier supplier, int variationId,
            TradeAgreementValidationModel tradeAgreementValidationModel = null)
        {
            try
            {
                var queryBuilder = LiteDbQueryBuilder.NewQuery();
                queryBuilder.In($"{WpProduct.VariationsIdExpression} ANY", variationId);
                WpProduct product = _database.GetOne<WpProduct>(supplier.Subdomain, queryBuilder.ToQuery());
                if (product != null)
                {
                    UpdateProductInformation(supplier, product, tradeAgreementValidationModel: tradeAgreementValidationModel);
                    UpdateProductsPurchaseLimit(supplier, new List<WpProduct>() { product });
                }
                return product;
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns every product whose lowercased SKU equals the lowercased text. Blank text
        /// returns an empty list without querying. shouldFilterProducts decides whether visibility
        /// filtering removes entries before pricing.
        /// </summary>
        public IList<WpProduct> GetProductsBySku(Supplier supplier, string text, bool shouldFilterProducts)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return new List<WpProduct>();
            }

            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            string name = text.ToLower();
            queryBuilder.In(WpProduct.SkuLowerExpression, name);
            List<WpProduct> productList = _database.Get<WpProduct>(supplier.Subdomain, queryBuilder.ToQuery());
            UpdateProductsInformation(supplier, productList, shouldFilterProducts);
            return productList;
        }

        public IList<WpProduct> GetProductsByBarcode(Supplier supplier, string barcode, bool shouldFilterProducts)
        {
            // Lowercases the barcode and compares it as a whole value against the named barcode
            // field. The matched products are then filtered and priced.
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            string name = barcode.ToLower();
            queryBuilder.In("BarcodesLowerExpression", name);
            List<WpProduct> productList = _database.Get<WpProduct>(supplier.Subdomain, queryBuilder.ToQuery());
            UpdateProductsInformation(supplier, productList, shouldFilterProducts);
            return productList;
        }

        /// <summary>
        /// Substring match across four fields: variation barcodes, variation SKUs, product barcodes
        /// and product SKU. A short input can match many products; for example, "12" finds one
        /// product with barcode "0123" and another with SKU "X12".
        /// </summary>
        public IList<WpProduct> GetProductsByBarcodeOrSku(Supplier supplier, string input, bool shouldFilterProducts = false)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            string name = input.ToLower();
            queryBuilder.Or(
                LiteDbQueryBuilder.NewQuery().Contains($"{WpProduct.VariationsBarcodeLowerExpression} ANY", name).ToQuery(),
                LiteDbQueryBuilder.NewQuery().Contains($"{WpProduct.VariationsSkuLowerExpression} ANY", name).ToQuery(),
                LiteDbQueryBuilder.NewQuery().Contains($"{WpProduct.BarcodesLowerExpression} ANY", name).ToQuery(),
                LiteDbQueryBuilder.NewQuery().Contains(WpProduct.SkuLowerExpression, name).ToQuery()
            );
            List<WpProduct> productList = _database.Get<WpProduct>(supplier.Subdomain, queryBuilder.ToQuery());

            // A product found through more than one field is kept once, first occurrence winning,
            // before it is priced.
            productList = productList.DistinctBy(i => i.Id).ToList();

            UpdateProductsInformation(supplier, productList, shouldFilterProducts);
            return productList;
        }

        private WpProduct GetProductByProductId(Supplier supplier, int productId)
        {
            // Reads by document key, then annotates price and purchase limits in the same way as
            // the variation-id path.
            WpProduct product = _database.GetById<WpProduct>(supplier.Subdomain, productId);
            if (product != null)
            {
                UpdateProductInformation(supplier, product);
                UpdateProductsPurchaseLimit(supplier, new List<WpProduct>() { product });
            }
            return product;
        }

        public IList<WpProduct> GetProductsByTagId(Supplier supplier, int tagId)
        {
            // Compares the tag id against the tag expression field, then filters and prices the
            // results.
            var queryBuilder = LiteDbQueryBuilder.NewQuery().In("TagsIdExpression", new BsonValue(tagId));
            List<WpProduct> productList = _database.Get<WpProduct>(supplier.Subdomain, queryBuilder.ToQuery());
            UpdateProductsInformation(supplier, productList);
            return productList;
        }

        /// <summary>
        /// A null or empty group returns an empty list. Otherwise the group is lowercased and
        /// compared as a whole, so "ABC" matches "abc" but "AB" does not match "ABC".
        /// </summary>
        public IList<WpProduct> GetProductsByProductGroup(Supplier supplier, string productGroup, TradeAgreementValidationModel tradeAgreementValidationModel = null, bool isInformationUpdateEnabled = true)
        {
            if (string.IsNullOrEmpty(productGroup))
            {
                return new List<WpProduct>();
            }

            var queryProductByProductGroup = productGroup.ToLower();
            var queryBuilder = LiteDbQueryBuilder.NewQuery().Equals("ProductGroupLowerExpression", queryProductByProductGroup);
            List<WpProduct> productList = _database.Get<WpProduct>(supplier.Subdomain, queryBuilder.ToQuery());

            // Callers that need the raw objects can turn off filtering and pricing. Otherwise the
            // validation model is passed on to pricing.
            if (isInformationUpdateEnabled)
            {
                UpdateProductsInformation(supplier, productList, tradeAgreementValidationModel: tradeAgreementValidationModel);
            }

            return productList;
        }

        /// <summary>
        /// Reads the shared "MSC" collection. Supplier and customerId only decide whether the read
        /// happens, and the collection name does not include the customer. Without both, an empty
        /// list is returned. Hidden products are always excluded, and the optional text matches
        /// barcodes, display name or SKU.
        /// </summary>
        public IList<WpProduct> GetMustSellProducts(Supplier supplier, int? customerId, string filterText = null)
        {
            var productList = new List<WpProduct>();
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            if (supplier != null && customerId.HasValue)
            {
                if (!string.IsNullOrWhiteSpace(filterText))
                {
                    filterText = filterText.ToLower();
                    queryBuilder.Or(
                        LiteDbQueryBuilder.NewQuery().Contains("BarcodesLowerExpression", filterText).ToQuery(),
                        LiteDbQueryBuilder.NewQuery().Contains(WpProduct.ProductDisplayNameLowerExpression, filterText).ToQuery(),
                        LiteDbQueryBuilder.NewQuery().Contains(WpProduct.SkuLowerExpression, filterText).ToQuery()
                    );
                }

                var visibilityQueryBuilder = LiteDbQueryBuilder.NewQuery().Equals("CatalogVisibility", "hidden");
                queryBuilder.Not(visibilityQueryBuilder.ToQuery());

                productList = _database.Get<WpProduct>(supplier.Subdomain, "MSC", queryBuilder.ToQuery());
            }
            UpdateProductsInformation(supplier, productList);
            return productList;
        }

        /// <summary>
        /// Rebuilds the "MSC" collection for a customer. The trade agreement setting chooses which
        /// service lists the must-sell ids, those products are refreshed from the server, and then
        /// they are read back one by one and swapped in for the collection's current contents. A
        /// null user returns without any change.
        /// </summary>
        public async Task FetchAndCacheMustSellProductsAsync(Supplier supplier, WpUser user)
        {
            if (user == null)
            {
                return;
            }

            bool isTradeAgreementEnabled = _settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled == true;
            int customerId = user.Id;
            IList<int> mustSellProductIds = isTradeAgreementEnabled ? _tradeAgreementV2.GetMustSellProductIds(supplier, user) : _tradeAgreement.GetMustSellProductIds(supplier, user);
            var mustSellProducts = new List<WpProduct>();
            if (!mustSellProductIds.IsNullOrEmpty())
            {
                // Fetching first stores fresh copies in the main collection, so the GetProduct
                // calls that follow read updated, priced products. Ids that resolve to nothing are
                // skipped.
                await FetchAndCacheProductsAsync(supplier, mustSellProductIds.ToArray());
                foreach (int productId in mustSellProductIds)
                {
                    WpProduct product = GetProduct(supplier, productId);
                    if (product != null)
                    {
                        mustSellProducts.Add(product);
                    }
                }
            }
            // The current contents are read before the swap, so ReplaceBulk receives the set that
            // is being replaced.
            IList<WpProduct> currentMustSellProducts = GetMustSellProducts(supplier, user.Id);
            // Two ids can resolve to the same parent product through its variations, so duplicates
            // are removed by id before storing.
            mustSellProducts = mustSellProducts.DistinctBy(p => p.Id).ToList();
            ReplaceAllSpecialProducts(supplier, mustSellProducts, currentMustSellProducts, "MSC");
        }

        /// <summary>
        /// Same rebuild as above, but the caller supplies the current "MSC" contents instead of a
        /// database read and receives the new list. With a null user the supplied list is returned
        /// untouched.
        /// </summary>
        public async Task<IList<WpProduct>> FetchAndCacheMustSellProductsAsync(Supplier supplier, WpUser user, /* Performance Tuning: fetch once, avoid required to fetch again, since we have the current value already in memory at create receipt. */ IList<WpProduct> currentMustSellProducts)
        {
            if (user == null)
            {
                return currentMustSellProducts;
            }

            bool isTradeAgreementEnabled = _settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled == true;
            IList<int> mustSellProductIds = isTradeAgreementEnabled ? _tradeAgreementV2.GetMustSellProductIds(supplier, user) : _tradeAgreement.GetMustSellProductIds(supplier, user);
            var mustSellProducts = new List<WpProduct>();
            if (!mustSellProductIds.IsNullOrEmpty())
            {
                await FetchAndCacheProductsAsync(supplier, mustSellProductIds.ToArray());
                foreach (int productId in mustSellProductIds)
                {
                    WpProduct product = GetProduct(supplier, productId);
                    if (product != null)
                    {
                        mustSellProducts.Add(product);
                    }
                }
            }

            mustSellProducts = mustSellProducts.DistinctBy(p => p.Id).ToList();
            ReplaceAllSpecialProducts(supplier, mustSellProducts, currentMustSellProducts, "MSC");
            return mustSellProducts;
        }

        private async Task<IList<WpProduct>> FetchProductsByIdAsync(Supplier supplier, IEnumerable<int> productIds)
        {
            return await _fetch.GetProductsFromCachedApiV4ByIdsAsync(supplier, productIds);
        }

        private async Task<IList<WpProduct>> FetchProductsBySkusAsync(Supplier supplier, IEnumerable<string> skus)
        {
            return await _fetch.GetProductsFromCachedApiV4BySkusAsync(supplier, skus);
        }

        /// <summary>
        /// Refreshes a set of products by id. It fetches them, annotates them against the stored
        /// categories, swaps the stored copies for the fetched ones, and prices the returned
        /// objects.
        /// </summary>
        public async Task<IList<WpProduct>> FetchAndCacheProductsAsync(Supplier supplier, IEnumerable<int> productIds)
        {
            IList<WpProduct> fetchedData = await FetchProductsByIdAsync(supplier, productIds);
            IList<WpCategory> categories = GetCategories(supplier);
            // GetProducts here reads the current set without filtering or pricing, so every
            // current copy is part of the set being replaced.
            IList<WpProduct> currentData = GetProducts(supplier, productIds.ToList(), false);
            // Categories are read from the database just before this call. Category annotation
            // therefore reflects whatever FetchAndCacheCategoriesAsync last stored.
            _productIntegrity.AnnotateProducts(fetchedData, categories);

            _database.ReplaceBulk(supplier.Subdomain, currentData, fetchedData);
            // Pricing is applied after the products are stored, so only the returned objects
            // carry prices for the selected customer.
            UpdateProductsInformation(supplier, fetchedData);
            return fetchedData;
        }

        /// <summary>
        /// Takes products the caller already holds instead of fetching them, then annotates and
        /// stores them. Nothing is awaited, so the task completes synchronously.
        /// </summary>
        public async Task<IList<WpProduct>> FetchAndCacheProductsFromJpAsync(Supplier supplier, IEnumerable<int> productIds, IList<WpProduct> jpProducts)
        {

            IList<WpProduct> fetchedData = jpProducts;
            IList<WpCategory> categories = GetCategories(supplier);
            IList<WpProduct> currentData = GetProducts(supplier, productIds.ToList());

            _productIntegrity.AnnotateProducts(fetchedData, categories);
            _database.ReplaceBulk(supplier.Subdomain, currentData, fetchedData);
            return fetchedData;
        }

        /// <summary>
        /// SKU-based form of the id refresh. GetProductsBySkus supplies the current copies, matched
        /// by exact SKU.
        /// </summary>
        public async Task<IList<WpProduct>> FetchAndCacheProductsBySkusAsync(Supplier supplier, IEnumerable<string> skus)
        {
            IList<WpProduct> fetchedData = await FetchProductsBySkusAsync(supplier, skus);
            IList<WpCategory> categories = GetCategories(supplier);
            IList<WpProduct> currentData = GetProductsBySkus(supplier, skus.ToList());

            _productIntegrity.AnnotateProducts(fetchedData, categories);
            _database.ReplaceBulk(supplier.Subdomain, currentData, fetchedData);
            return fetchedData;
        }

        /// <summary>
        /// The caller passes the products to replace, which skips the local read. The fetched
        /// products are returned unpriced.
        /// </summary>
        public async Task<IList<WpProduct>> FetchAndCacheProductsAsync(Supplier supplier, IEnumerable<int> productIds, IList<WpProduct> existingProducts)
        {
            IList<WpProduct> fetchedData = await FetchProductsByIdAsync(supplier, productIds);
            IList<WpCategory> categories = GetCategories(supplier);

            _productIntegrity.AnnotateProducts(fetchedData, categories);
            _database.ReplaceBulk(supplier.Subdomain, existingProducts, fetchedData);
            return fetchedData;
        }

        /// <summary>
        /// Full catalog refresh under the "products" cooldown key. The whole stored product
        /// collection is replaced by the fetched set. If the cooldown service does not run the
        /// action, an empty list is returned.
        /// </summary>
        public async Task<IList<WpProduct>> FetchAndCacheProductsAsync(Supplier supplier, bool isForced = false)
        {
            IList<WpProduct> fetchedData = new List<WpProduct>();
            await _cooldown.Run(supplier, "products", async () =>
            {
                fetchedData = await _fetch.GetProductsFromCachedApiV4Async(supplier);
                IList<WpCategory> categories = GetCategories(supplier);

                _productIntegrity.AnnotateProducts(fetchedData, categories);

                _database.ReplaceAll(supplier.Subdomain, fetchedData);
            }, 30, isForced);
            return fetchedData;
        }

        /// <summary>
        /// Incremental sync that keeps asking for products modified since updatedAtMin, always from
        /// offset 0, and moves updatedAtMin to the newest DateModified of each page. Each page is
        /// annotated, upserted and announced through MessagingCenter as "ProductUpdatedToDatabase".
        /// Listeners and the database receive the products, and the returned list stays the one
        /// created at the start.
        /// </summary>
        public async Task<IList<WpProduct>> FetchAndCacheProductFromCachedPaginationApiV4Async(Supplier supplier, DateTime updatedAtMin, bool isForced = false)
        {
            List<WpProduct> fetchedData = new List<WpProduct>();

            int productApiFetchLimit;
            // The page size comes from cloud settings. A missing setting gives 0.
            int productFetchLimit = _settings?.CloudSettings?.Product?.ProductPaginationLimit ?? 0;
            int productApiFetchLimitMultiplier = 1;
            productApiFetchLimit = productFetchLimit * productApiFetchLimitMultiplier;

            string updatedAtOrderBy = "asc";
            bool anyPaginationDataFetched = true;

            // Forcing starts from DateTime tick 0, so every product is requested again.
            if (isForced)
            {
                updatedAtMin = new DateTime(0);
            }

            while (anyPaginationDataFetched)
            {
                IList<WpProduct> fetchedProducts = await _fetch.GetProductsApiV4PaginationAsync(supplier, 0, productApiFetchLimit, updatedAtOrderBy, updatedAtMin);

                // The loop continues only while the session's current supplier subdomain contains
                // the requested one. If the session switches supplier during the sync, the loop
                // stops before writing anything more.
                if (_session.Supplier != null && _session.Supplier.Subdomain.Contains(supplier.Subdomain))
                {
                    if (!fetchedProducts.Any())
                    {
                        anyPaginationDataFetched = false;
                        break;
                    }

                    IList<WpCategory> categories = GetCategories(supplier);
                    _productIntegrity.AnnotateProducts(fetchedProducts, categories);

                    // A page shorter than the configured base size is treated as the last one, but
                    // it is still stored before the loop ends. The comparison uses the base size,
                    // not the enlarged request size.
                    if (fetchedProducts.Any() && fetchedProducts.Count < productFetchLimit)
                    {
                        anyPaginationDataFetched = false;
                    }

                    // DefaultIfEmpty guards Max, although an empty page has already left the loop
                    // above.
                    DateTime updatedAtMax = fetchedProducts.Select(i => i.DateModified).DefaultIfEmpty(new DateTime(0)).Max();

                    // Each request starts at offset 0 with updatedAtMin as its lower bound, so a
                    // page whose newest timestamp equals that bound has made no progress. The
                    // request then grows by one base size. For example, with base 100 and 100
                    // products all modified at T while updatedAtMin is already T, the next request
                    // asks for 200. Once the newest timestamp moves past T, the size drops back to
                    // 100.
                    if (updatedAtMax == updatedAtMin)
                    {
                        productApiFetchLimitMultiplier++;
                        productApiFetchLimit = productFetchLimit * productApiFetchLimitMultiplier;
                    }
                    else
                    {
                        productApiFetchLimitMultiplier = 1;
                        productApiFetchLimit = productFetchLimit * productApiFetchLimitMultiplier;
                    }

                    updatedAtMin = updatedAtMax;

                    _database.Upsert(supplier.Subdomain, fetchedProducts);

                    MessagingCenter.Send<object, IList<WpProduct>>(this, "ProductUpdatedToDatabase", fetchedProducts);
                }
                else
                {
                    break;
                }
            }

            return fetchedData;
        }

        private async Task<IList<WpProduct>> FetchProductsInCategoryAsync(Supplier supplier, int categoryId)
        {
            return await _fetch.GetProductsInCategoryFromCachedApiV4Async(supplier, categoryId);
        }

        public async Task<IList<WpProduct>> FetchAndCacheProductsInCategoryAsync(Supplier supplier, int categoryId)
        {
            // Reads the stored copies for the category before fetching, so the swap works on
            // exactly what was stored. That read applies no filtering or pricing.
            IList<WpProduct> currentData = GetProducts(supplier, categoryId);
            IList<WpProduct> fetchedData = await FetchProductsInCategoryAsync(supplier, categoryId);
            IList<WpCategory> categories = GetCategories(supplier);

            _productIntegrity.AnnotateProducts(fetchedData, categories);

            _database.ReplaceBulk(supplier.Subdomain, currentData, fetchedData);
            return fetchedData;
        }

        /// <summary>
        /// Same as above, with the caller's list used as the current set.
        /// </summary>
        public async Task<IList<WpProduct>> FetchAndCacheProductsInCategoryAsync(Supplier supplier, int categoryId, IList<WpProduct> currentData)
        {
            IList<WpProduct> fetchedData = await FetchProductsInCategoryAsync(supplier, categoryId);
            IList<WpCategory> categories = GetCategories(supplier);

            _productIntegrity.AnnotateProducts(fetchedData, categories);

            _database.ReplaceBulk(supplier.Subdomain, currentData, fetchedData);
            return fetchedData;
        }

        /// <summary>
        /// Reads the customer's own frequently purchased collection, named "FPPC", an underscore
        /// and the id. Without both supplier and customer, an empty list comes back. Text and
        /// hidden-product filtering match the must-sell read.
        /// </summary>
        public IList<WpProduct> GetFrequentlyPurchasedProducts(Supplier supplier, int? customerId, string filterText = null)
        {
            var productList = new List<WpProduct>();
            var queryBuilder = LiteDbQueryBuilder.NewQuery();
            if (supplier != null && customerId.HasValue)
            {
                if (!string.IsNullOrWhiteSpace(filterText))
                {
                    filterText = filterText.ToLower();
                    queryBuilder.Or(
                        LiteDbQueryBuilder.NewQuery().Contains("BarcodesLowerExpression", filterText).ToQuery(),
                        LiteDbQueryBuilder.NewQuery().Contains(WpProduct.ProductDisplayNameLowerExpression, filterText).ToQuery(),
                        LiteDbQueryBuilder.NewQuery().Contains(WpProduct.SkuLowerExpression, filterText).ToQuery()
                    );
                }

                var visibilityQueryBuilder = LiteDbQueryBuilder.NewQuery().Equals("CatalogVisibility", "hidden");
                queryBuilder.Not(visibilityQueryBuilder.ToQuery());

                var collection = GetKeyWithCustomerId("FPPC", customerId);
                productList = _database.Get<WpProduct>(supplier.Subdomain, collection, queryBuilder.ToQuery());
            }
            UpdateProductsInformation(supplier, productList);
            return productList;
        }

        /// <summary>
        /// Recomputes the customer's list from price history since fromDate, under a cooldown keyed
        /// by debtor code. A full catalog refresh runs first under its own half-day cooldown key,
        /// so the SKU lookups in the calculation can find products. The true passed to that refresh
        /// only forces the catalog's "products" cooldown, not the half-day one.
        /// </summary>
        public async Task FetchAndCacheFrequentlyPurchasedProductsAsync(Supplier supplier, int? customerId, string debtorCode, int minimumFrequentlyPurchasedProductsTimes, DateTime fromDate, bool isForced = false)
        {
            var frequentlyPurchasedProducts = new List<WpProduct>();
            if (supplier != null && customerId.HasValue)
            {
                await _cooldown.Run(supplier, $"frequently_purchased_products_{debtorCode}", async () =>
                {
                    IList<WpPriceHistoryItem> fetchLineItems = await _fetch.GetPriceHistoryAsync(supplier, debtorCode, fromDate);

                    var popularProductScore = new Dictionary<string, int>();
                    var productsByMostPurchasedFrequency = new List<WpProduct>();
                    await _cooldown.Run(supplier, $"fetch_cache_all_products", async () =>
                    {
                        await FetchAndCacheProductsAsync(supplier, true);
                    }, ICooldownService.HalfDayCooldownInMinutes);

                    // The current collection is read so that an existing list is replaced as a
                    // whole. If it is empty, the new products are upserted instead.
                    IList<WpProduct> currentData = GetFrequentlyPurchasedProducts(supplier, customerId, null);
                    CaculateAndPopulateFrequentlyPurchasedProduct(supplier, fetchLineItems, customerId.Value, minimumFrequentlyPurchasedProductsTimes, currentData);
                }, 30, isForced);
            }
        }

        /// <summary>
        /// Variant without its own outer cooldown. It takes the current list from the caller and
        /// returns the computed products. Without a supplier or customer id, the caller's list
        /// comes back unchanged.
        /// </summary>
        public async Task<IList<WpProduct>> FetchAndCacheFrequentlyPurchasedProductsAsync(Supplier supplier, int? customerId, string debtorCode, int minimumFrequentlyPurchasedProductsTimes, DateTime fromDate, IList<WpProduct> currentData)
        {
            if (supplier != null && customerId.HasValue)
            {
                IList<WpPriceHistoryItem> fetchLineItems = await _fetch.GetPriceHistoryAsync(supplier, debtorCode, fromDate);

                var popularProductScore = new Dictionary<string, int>();
                var productsByMostPurchasedFrequency = new List<WpProduct>();
                await _cooldown.Run(supplier, $"fetch_cache_all_products", async () =>
                {
                    await FetchAndCacheProductsAsync(supplier, true);
                }, ICooldownService.HalfDayCooldownInMinutes);

                return CaculateAndPopulateFrequentlyPurchasedProduct(supplier, fetchLineItems, customerId.Value, minimumFrequentlyPurchasedProductsTimes, currentData).ToList();
            }
            return currentData;
        }

        public void PopulatePriceHistoryItemsAndCacheFrequentlyPurchasedProducts(Supplier supplier, IList<WpPriceHistoryItem> priceHistoryItems, int minimumFrequentlyPurchasedProductsTimes)
        {
            // The visible, priced product list is read only to check that something is stored
            // locally. If nothing is, or there is no history, the method returns early.
            var existingProducts = GetProducts(supplier, excludeHiddenProducts: true);
            if (supplier == null || priceHistoryItems.IsNullOrEmpty() || existingProducts.IsNullOrEmpty())
            {
                return;
            }

            // Price history already loaded is split by customer, and each customer's collection is
            // rebuilt. Entries without a customer id are ignored.
            var groupedByCustomerId = priceHistoryItems.Where(i => i.CustomerId.HasValue).GroupBy(i => i.CustomerId).ToList();
            foreach (var group in groupedByCustomerId)
            {
                int customerId = group.Key.Value;
                var priceHistoryItemsByCustomer = group.ToList();
                // Null current data means each customer's collection is upserted rather than
                // replaced.
                CaculateAndPopulateFrequentlyPurchasedProduct(supplier, priceHistoryItemsByCustomer, customerId, minimumFrequentlyPurchasedProductsTimes, null);
            }
        }

        /// <summary>
        /// Counts purchases per SKU, then stores the products bought at least the minimum number of times
        /// in the customer's Frequently Purchased Product Category (FPPC) collection.
        /// </summary>
        private IList<WpProduct> CaculateAndPopulateFrequentlyPurchasedProduct(Supplier supplier, IList<WpPriceHistoryItem> priceHistoryItems, int customerId, int minimumFrequentlyPurchasedProductsTimes, IList<WpProduct> currentData)
        {
            var popularProductScore = new Dictionary<string, int>();
            var productsByMostPurchasedFrequency = new List<WpProduct>();

            // Example: SKUs A, B, A, C, A with a minimum of 2 give scores A=3, B=1 and C=1, so
            // only A qualifies. Lines without a SKU are not counted.
            foreach (var item in priceHistoryItems)
            {
                string sku = item.LineItemProductSku;
                if (sku != null)
                {
                    if (!popularProductScore.ContainsKey(sku))
                    {
                        popularProductScore[sku] = 1;
                    }
                    else
                    {
                        popularProductScore[sku] += 1;
                    }
                }
            }

            // Each qualifying SKU is resolved through the exact SKU lookup, with additional
            // information and purchase limits annotated. SKUs with no stored product are dropped.
            // The result is not sorted by score.
            foreach (var product in popularProductScore.Where(d => d.Value >= minimumFrequentlyPurchasedProductsTimes))
            {
                WpProduct wpProduct = GetProductBySku(supplier, product.Key, true);
                if (wpProduct != null)
                {
                    productsByMostPurchasedFrequency.Add(wpProduct);
                }
            }
            string collection = GetKeyWithCustomerId("FPPC", customerId);
            // A null or empty current list leaves nothing to swap out, so the products are
            // upserted. Otherwise the stored set is replaced by the new one.
            if (currentData.IsNullOrEmpty())
            {
                UpsertSpecialProducts(supplier, productsByMostPurchasedFrequency, collection);
            }
            else
            {
                ReplaceAllSpecialProducts(supplier, productsByMostPurchasedFrequency, currentData, collection);
            }
			
            return productsByMostPurchasedFrequency;
        }

        private void ReplaceAllSpecialProducts(Supplier supplier, IList<WpProduct> fetchedData, IList<WpProduct> currentData, string key)
        {
            if (supplier != null)
            {
                // Indexes are ensured before each write, so a newly created per-customer
                // collection can be queried with the same expressions as the main collection.
                EnsureIndexesForSpecialProductsCollection(supplier, key);
                _database.ReplaceBulk(supplier.Subdomain, key, currentData, fetchedData);
            }
        }

        private void UpsertSpecialProducts(Supplier supplier, IList<WpProduct> fetchedData, string key)
        {
            if (supplier != null)
            {
                // Upsert adds or overwrites by id and removes nothing already in the collection.
                EnsureIndexesForSpecialProductsCollection(supplier, key);
                _database.Upsert(supplier.Subdomain, key, fetchedData);
            }
        }

        private void EnsureIndexesForSpecialProductsCollection(Supplier supplier, string key)
        {
            // Creates each index declared by WpProduct on the named collection as non-unique. The
            // third argument of LiteDB's EnsureIndex is the unique flag.
            var liteCollection = _database.GetProjectCollection<WpProduct>(supplier.Subdomain, key);
            foreach (var index in new WpProduct().GetIndexes())
            {
                liteCollection.EnsureIndex(index.Field, index.Expression, false);
            }
        }

        /// <summary>
        /// Example: ("FPPC", 42) gives "FPPC_42", and a null id gives "FPPC" unchanged.
        /// </summary>
        private string GetKeyWithCustomerId(string key, int? customerId)
        {
            if (!customerId.HasValue)
            {
                return key;
            }
            else
            {
                return string.Format("{0}_{1}", key, customerId.Value);
            }
        }

        #endregion





        #region Generate products file

        /// <summary>
        /// Reads raw products, unfiltered and unpriced, whose display name, variation SKUs or SKU
        /// contain the lowercased text. The search refresh below uses them as the current set.
        /// </summary>
        public IList<WpProduct> GetRawProductsBySearchText(Supplier supplier, string searchText)
        {
            searchText = searchText.ToLower();
            var queryBuilder = LiteDbQueryBuilder.NewQuery();

            queryBuilder = queryBuilder.Or(
                LiteDbQueryBuilder.NewQuery().Contains(WpProduct.ProductDisplayNameLowerExpression, searchText).ToQuery(),
                LiteDbQueryBuilder.NewQuery().Contains($"{WpProduct.VariationsSkuLowerExpression} ANY", searchText).ToQuery(),
                LiteDbQueryBuilder.NewQuery().Contains(WpProduct.SkuLowerExpression, searchText).ToQuery()
            );

            IList<WpProduct> products = _database.Get<WpProduct>(supplier.Subdomain, queryBuilder.ToQuery());

            return products;
        }

        private async Task<IList<WpProduct>> FetchProductsUsingSearchAsync(Supplier supplier, string searchKeyword)
        {
            return await _fetch.GetProductsUsingSearchFromCachedApiV4Async(supplier, searchKeyword);
        }

        public async Task<IList<WpProduct>> FetchAndCacheProductsUsingSearchAsync(Supplier supplier, string searchKeyword)
        {
            // Current matches are read before the fetch. An empty or null server result leaves the
            // local copies untouched instead of replacing them with nothing.
            IList<WpProduct> currentData = GetRawProductsBySearchText(supplier, searchKeyword);
            IList<WpProduct> fetchedData = await FetchProductsUsingSearchAsync(supplier, searchKeyword);
            IList<WpCategory> categories = GetCategories(supplier);

            if (!fetchedData.IsNullOrEmpty())
            {
                _productIntegrity.AnnotateProducts(fetchedData, categories);

                _database.ReplaceBulk(supplier.Subdomain, currentData, fetchedData);
            }

            return fetchedData;
        }

        public async Task<IList<WpProduct>> FetchAndCacheProductsUsingSearchAsync(Supplier supplier, string searchKeyword, IList<WpProduct> currentData)
        {
            // The keyword is lowercased before it is sent, whereas the overload above sends it as
            // given.
            searchKeyword = searchKeyword.ToLower();
            IList<WpProduct> fetchedData = await FetchProductsUsingSearchAsync(supplier, searchKeyword);
            IList<WpCategory> categories = GetCategories(supplier);

            if (!fetchedData.IsNullOrEmpty())
            {
                _productIntegrity.AnnotateProducts(fetchedData, categories);

                _database.ReplaceBulk(supplier.Subdomain, currentData, fetchedData);
            }

            return fetchedData;
        }


        public async Task<IList<WpProduct>> FetchAndCacheProductUsingBarcodeAsync(Supplier supplier, string barcode)
        {
            // A null response becomes an empty list. Results are upserted, so stored products that
            // no longer match the barcode stay in place.
            IList<WpProduct> fetchedData = await _fetch.GetProductUsingBarcodeFromCachedApiV4Async(supplier, barcode) ?? new List<WpProduct>();
            if (!fetchedData.IsNullOrEmpty())
            {
                IList<WpCategory> categories = GetCategories(supplier);
                _productIntegrity.AnnotateProducts(fetchedData, categories);
                _database.Upsert(supplier.Subdomain, fetchedData);
            }
            return fetchedData;
        }

        /// <summary>
        /// Sets absolute stock from a count. For each item, the product is found through its
        /// variation id, and the inventory row for the branch and batch gets both sellable and
        /// physical quantity set to the counted value. Items whose product or variation cannot be
        /// found are skipped.
        /// </summary>
        public void UpdateProductInventoryInLocalDatabase(Supplier supplier, int branchId, IList<WpStockCountEventItem> stockCountEventItems)
        {
            if (stockCountEventItems.IsNullOrEmpty())
            {
                return;
            }

            var productList = new List<WpProduct>();

            foreach (var item in stockCountEventItems)
            {
                WpProduct product = GetProduct(supplier, item.ProductId);
                // The item's ProductId is read as a variation id. GetProduct returns the parent
                // product, and the variation with that same id is picked from it.
                WpVariation variation = product?.Variations?.FirstOrDefault(i => i.Id == item.ProductId);
                WpProductInventory productInventory = variation?.Inventory?.FirstOrDefault(i => i.BranchId == branchId && i.BatchNumber == item.Batch);
                if (product != null && variation != null && productInventory != null)
                {
                    productInventory.SellableStockQuantity = item.Quantity;
                    productInventory.PhysicalStockQuantity = item.Quantity;
                    productList.Add(product);
                }
                else if (product != null && variation != null && productInventory == null)
                {
                    // A branch with no row for the batch gets a new row holding the counted
                    // quantity. Only branch and quantities are set on it.
                    var newProductInventory = new WpProductInventory()
                    {
                        BranchId = branchId,
                        SellableStockQuantity = item.Quantity,
                        PhysicalStockQuantity = item.Quantity
                    };
                    if (variation.Inventory == null)
                    {
                        variation.Inventory = new List<WpProductInventory>();
                    }
                    // Inventory is reassigned from Concat, so the variation's sequence ends with
                    // the new row appended.
                    variation.Inventory = variation.Inventory.Concat(newProductInventory);
                    productList.Add(product);
                }
            }

            // Changed products are written to the database and pushed to the catalog cache, so
            // in-memory catalog reads see the new stock as well.
            if (!productList.IsNullOrEmpty())
            {
                _database.Upsert(supplier.Subdomain, productList);
                _catalogService.UpdateProductsInCache(productList);
            }
        }

        /// <summary>
        /// Update local products' inventory based on the order status.
        /// </summary>
        public void UpdateProductInventoryInLocalDatabase(Supplier supplier, WpOrder order)
        {
            // Applies an order's line quantities as relative stock changes. The statuses listed in
            // cloud settings decide whether the to-branch gains stock, the from-branch loses it,
            // or both, as for a transfer.
            string orderStatus = order.StatusSlug;
            bool isStockItemAssembly = order.IsStockItemAssembly();

            // Each distinct product id is resolved once; a missing id becomes 0, and variation ids
            // resolve to their parent. The loop below changes these shared objects, and they are
            // saved together at the end.
            List<WpProduct> products = order.LineItems.Select(i => i.ProductId.GetValueOrDefault()).ToList()
                                                .Distinct()
                                                .Select(i => GetProduct(supplier, i))
                                                .Where(w => w != null)
                                                .Distinct().ToList();

            WpCloudSettingsStock cloudSettingsStock = _settings.CloudSettings.SettingsStock;
            IList<string> increaseOrderStatuses = cloudSettingsStock.IncreaseProductStockQuantityToLocationOrderStatuses;
            IList<string> decreaseOrderStatuses = cloudSettingsStock.DecreaseProductStockQuantityFromLocationOrderStatuses;
            bool toIncreaseProductStock = !increaseOrderStatuses.IsNullOrEmpty() && increaseOrderStatuses.Contains(orderStatus);
            bool toDecreaseProductStock = !decreaseOrderStatuses.IsNullOrEmpty() && decreaseOrderStatuses.Contains(orderStatus);
            // A status in neither list returns before any line is examined.
            if (!toIncreaseProductStock && !toDecreaseProductStock)
            {
                return;
            }

            for (int i = 0; i < order.LineItems.Count; i++)
            {
                WpLineItem lineItem = order.LineItems[i];
                string firstAttributeOptionNameFromMeta = lineItem.GetFirstAttributeOptionNameFromMeta();
                // A line matches a product by the product's own id or by the id of one of its
                // variations.
                WpProduct product = products.FirstOrDefault(i => i.Id == lineItem.ProductId || i.Variations.Any(v => v.Id == lineItem.ProductId));

                // Lines without a first attribute option name in their meta are skipped entirely.
                if (firstAttributeOptionNameFromMeta != null && product != null)
                {
                    WpLineItemMeta wpLineItemMeta = lineItem.GetLineItemMetaBasedOnKey(firstAttributeOptionNameFromMeta);
                    string firstAttributeOptionName = wpLineItemMeta?.Label?.Replace("pa_", string.Empty);
                    string firstAttributeOptionValue = wpLineItemMeta?.Value;
                    // The variation is taken by id when the meta exists or the line is not a
                    // parent. If no variation has that id, the integrity service picks one by
                    // attribute name, with the "pa_" prefix stripped from the label, and by value.
                    // A parent line without meta gets no variation and changes no stock.
                    WpVariation wpVariation = wpLineItemMeta != null || !lineItem.IsParent ? (product.Variations.FirstOrDefault(i => i.Id == lineItem.ProductId) ?? _productIntegrity.GetSelectedVariation(product, firstAttributeOptionName, firstAttributeOptionValue)) : null;

                    string lineItemBatchNumber = lineItem.GetBatchNumber();

                    int toBranchId = order.ToBranchId;
                    bool toIncreaseLineItemToLocationProductStock = toIncreaseProductStock;
                    // In a stock item assembly, the first line is the only one added to stock, at
                    // the to-location stored on that line, and every later line only takes part in
                    // the decrease. If the location text is not a number, int.TryParse sets
                    // toBranchId to 0.
                    if (isStockItemAssembly)
                    {
                        if (i == 0)
                        {
                            int.TryParse(lineItem.GetLineItemToLocation(), out toBranchId);
                        }
                        else
                        {
                            toIncreaseLineItemToLocationProductStock = false;
                        }
                    }

                    if (toIncreaseLineItemToLocationProductStock)
                    {
                        // Bundle and composite products are looked up in product.Inventory, and
                        // other products in the variation's rows. A line without a batch number
                        // takes the first row for the branch, whatever its batch.
                        WpProductInventory wpProductInventory = !product.IsBundleOrComposite
                                                                ? wpVariation?.Inventory?.FirstOrDefault(i => i.BranchId == toBranchId && (lineItemBatchNumber.IsNullOrEmpty() || i.BatchNumber == lineItem.GetBatchNumber()))
                                                                : product.Inventory?.FirstOrDefault(i => i.BranchId == toBranchId && (lineItemBatchNumber.IsNullOrEmpty() || i.BatchNumber == lineItem.GetBatchNumber()));
                        // Stock changes only when a variation was resolved for the line.
                        if (wpVariation != null && wpProductInventory != null)
                        {
                            wpProductInventory.SellableStockQuantity += lineItem.Quantity;
                            wpProductInventory.PhysicalStockQuantity += lineItem.Quantity;
                        }
                        else if (wpVariation != null && wpProductInventory == null)
                        {
                            // A branch with no matching row gets a new row that starts at the line
                            // quantity.
                            var newWpProductInventory = new WpProductInventory()
                            {
                                BranchId = toBranchId,
                                SellableStockQuantity = lineItem.Quantity,
                                PhysicalStockQuantity = lineItem.Quantity
                            };
                            if (wpVariation.Inventory == null)
                            {
                                wpVariation.Inventory = new List<WpProductInventory>();
                            }
                            wpVariation.Inventory = wpVariation.Inventory.Concat(newWpProductInventory);
                        }
                    }

                    int fromBranchId = order.FromBranchId;
                    bool toDecreaseLineItemFromLocationProductStock = toDecreaseProductStock;
                    // For assemblies the roles are reversed here: lines after the first are
                    // deducted from the from-location stored on each line, and the first line is
                    // not deducted. A failed parse sets fromBranchId to 0.
                    if (isStockItemAssembly)
                    {
                        if (i > 0)
                        {
                            int.TryParse(lineItem.GetFromLocation(), out fromBranchId);
                        }
                        else
                        {
                            toDecreaseLineItemFromLocationProductStock = false;
                        }
                    }

                    if (toDecreaseLineItemFromLocationProductStock)
                    {
                        WpProductInventory wpProductInventory = !product.IsBundleOrComposite
                                                                ? wpVariation?.Inventory?.FirstOrDefault(i => i.BranchId == fromBranchId && (lineItemBatchNumber.IsNullOrEmpty() ||i.BatchNumber == lineItem.GetBatchNumber()))
                                                                : product.Inventory?.FirstOrDefault(i => i.BranchId == fromBranchId && (lineItemBatchNumber.IsNullOrEmpty() ||i.BatchNumber == lineItem.GetBatchNumber()));
                        if (wpVariation != null && wpProductInventory != null)
                        {
                            wpProductInventory.SellableStockQuantity -= lineItem.Quantity;
                            wpProductInventory.PhysicalStockQuantity -= lineItem.Quantity;
                        }
                        else if (wpVariation != null && wpProductInventory == null)
                        {
                            // A decrease at a branch with no row creates a row with negative
                            // stock, so the deduction is still recorded. For example, a quantity
                            // of 3 gives -3 sellable and -3 physical.
                            var newWpProductInventory = new WpProductInventory()
                            {
                                BranchId = fromBranchId,
                                SellableStockQuantity = -lineItem.Quantity,
                                PhysicalStockQuantity = -lineItem.Quantity
                            };
                            if (wpVariation.Inventory == null)
                            {
                                wpVariation.Inventory = new List<WpProductInventory>();
                            }
                            wpVariation.Inventory = wpVariation.Inventory.Concat(newWpProductInventory);
                        }
                    }
                }
            }

            // Every resolved product is saved and pushed to the catalog cache, whether or not a
            // line changed it.
            if (!products.IsNullOrEmpty())
            {
                _database.Upsert(supplier.Subdomain, products);
                _catalogService.UpdateProductsInCache(products);
            }
        }

        /// <summary>
        /// For PO, based on po receipt received quantity
        /// Update product PER table inventory
        /// </summary>
        public void UpdateProductInventoryInLocalDatabaseBasedOnReceivedQuantity(Supplier supplier, WpOrder order)
        {
            // Adds received quantities, not ordered ones, to the to-branch when the order status
            // is listed as an increase status. Any other status returns before any change is made.
            int toBranchId = order.ToBranchId;
            string orderStatus = order.StatusSlug;

            List<WpProduct> products = order.LineItems.Select(i => i.ProductId.GetValueOrDefault()).ToList()
                                                .Distinct()
                                                .Select(i => GetProduct(supplier, i))
                                                .Where(w => w != null)
                                                .Distinct().ToList();

            WpCloudSettingsStock cloudSettingsStock = _settings.CloudSettings.SettingsStock;
            IList<string> increaseOrderStatuses = cloudSettingsStock.IncreaseProductStockQuantityToLocationOrderStatuses;
            bool toIncreaseProductStock = !increaseOrderStatuses.IsNullOrEmpty() && increaseOrderStatuses.Contains(orderStatus);

            if (!toIncreaseProductStock)
            {
                return;
            }

            // Each line goes through the same product, variation and row lookup as the order-based
            // update, but without the assembly rules or any decrease.
            foreach (WpLineItem lineItem in order.LineItems)
            {
                string firstAttributeOptionNameFromMeta = lineItem.GetFirstAttributeOptionNameFromMeta();
                WpProduct product = products.FirstOrDefault(i => i.Id == lineItem.ProductId || i.Variations.Any(v => v.Id == lineItem.ProductId));

                if (firstAttributeOptionNameFromMeta != null && product != null)
                {
                    WpLineItemMeta wpLineItemMeta = lineItem.GetLineItemMetaBasedOnKey(firstAttributeOptionNameFromMeta);
                    string firstAttributeOptionName = wpLineItemMeta?.Label?.Replace("pa_", string.Empty);
                    string firstAttributeOptionValue = wpLineItemMeta?.Value;
                    WpVariation wpVariation = wpLineItemMeta != null || !lineItem.IsParent ? (product.Variations.FirstOrDefault(i => i.Id == lineItem.ProductId) ?? _productIntegrity.GetSelectedVariation(product, firstAttributeOptionName, firstAttributeOptionValue)) : null;

                    string lineItemBatchNumber = lineItem.GetBatchNumber();
                    if (toIncreaseProductStock)
                    {
                        WpProductInventory wpProductInventory = !product.IsBundleOrComposite
                                                                ? wpVariation?.Inventory?.FirstOrDefault(i => i.BranchId == toBranchId && (lineItemBatchNumber.IsNullOrEmpty() || i.BatchNumber == lineItem.GetBatchNumber()))
                                                                : product.Inventory?.FirstOrDefault(i => i.BranchId == toBranchId && (lineItemBatchNumber.IsNullOrEmpty() || i.BatchNumber == lineItem.GetBatchNumber()));
                        if (wpVariation != null && wpProductInventory != null)
                        {
                            // Example: a TotalReceivedQuantity of 4 on a row holding 10 leaves 14
                            // sellable and 14 physical.
                            wpProductInventory.SellableStockQuantity += lineItem.TotalReceivedQuantity;
                            wpProductInventory.PhysicalStockQuantity += lineItem.TotalReceivedQuantity;
                        }
                        else if (wpVariation != null && wpProductInventory == null)
                        {
                            var newWpProductInventory = new WpProductInventory()
                            {
                                BranchId = toBranchId,
                                SellableStockQuantity = lineItem.TotalReceivedQuantity,
                                PhysicalStockQuantity = lineItem.TotalReceivedQuantity
                            };
                            if (wpVariation.Inventory == null)
                            {
                                wpVariation.Inventory = new List<WpProductInventory>();
                            }
                            wpVariation.Inventory = wpVariation.Inventory.Concat(newWpProductInventory);
                        }
                    }
                }
            }

            if (!products.IsNullOrEmpty())
            {
                _database.Upsert(supplier.Subdomain, products);
                _catalogService.UpdateProductsInCache(products);
            }
        }

        #endregion





        #region Update product information

        /// <summary>
        /// Prices one product for the session's selected customer. With trade agreements enabled,
        /// the V2 services price it and annotate its trade agreement items, and the method returns
        /// there, so shouldAnnotateAdditionaInformation has no effect on that path. Otherwise
        /// price-book pricing and tax exclusion run, followed by the optional extra annotation.
        /// Agreements or agreement items passed in are handed on to the pricing services.
        /// </summary>
        private void UpdateProductInformation(Supplier supplier, WpProduct product, bool shouldAnnotateAdditionaInformation = true, TradeAgreementValidationModel tradeAgreementValidationModel = null, IList<ProductTradeAgreement> allProductTradeAgreements = null, IList<WpProductTradeAgreementItem> allProductTradeAgreementItems = null)
        {
            bool isTradeAgreementEnabled = _settings?.CloudSettings.Site?.TradeAgreement?.IsEnabled == true;
            if (isTradeAgreementEnabled)
            {
                WpUser user = _session.SelectedCustomer;
                var model = new TradeAgreementDependentVariableModel()
                {
                    Product = product,
                    User = user,
                    SelectedDocumentIncoterm = tradeAgreementValidationModel?.SelectedIncoterm,
                    SelectedLineItemIncoterm = tradeAgreementValidationModel?.SelectedIncotermFromLineItem
                };
                _personalizedCatalogV2.UpdateProductPrice(supplier, model, allProductTradeAgreements, allProductTradeAgreementItems);
                _tradeAgreementV2.AnnotateAdditionalProductTradeAgreementItemInformation(model);
                return;
            }

            UpdateProductPrice(supplier, product, tradeAgreementValidationModel, allProductTradeAgreements);
            if (shouldAnnotateAdditionaInformation)
            {
                UpdateAdditionalProductInformation(supplier, product);
            }
        }

        private void UpdateProductPrice(Supplier supplier, WpProduct product, TradeAgreementValidationModel tradeAgreementValidationModel = null, IList<ProductTradeAgreement> allProductTradeAgreements = null)
        {
            // An explicitly passed validation model takes priority over the session's. ExcludeTax
            // runs after pricing, so it works on the price just set.
            _personalizedCatalog.UpdateProductPriceFromPriceBook(supplier, product, _session.SelectedCustomer, tradeAgreementValidationModel ?? _session.TradeAgreementValidationModel, allProductTradeAgreements);
            _tax.ExcludeTax(product);
        }

        /// <summary>
        /// Main entry point for filtering and pricing a list in place. Products that fail the
        /// visibility checks are removed from the caller's own list, and each remaining product is
        /// then priced. When the mobile indexing setting is on, the indexed variant handles the
        /// whole call.
        /// </summary>
        public void UpdateProductsInformation(Supplier supplier, IList<WpProduct> products, bool shouldFilterProduct = true, TradeAgreementValidationModel tradeAgreementValidationModel = null, IList<int> notVisibleProductIds = null)
        {
            bool shouldImproveV2PerformanceMobile = _settings?.CloudSettings?.Site?.TradeAgreement?.MobileIndexing == true;
            if (shouldImproveV2PerformanceMobile)
            {
                UpdateProductsInformationWithIndexing(supplier, products, shouldFilterProduct, tradeAgreementValidationModel, notVisibleProductIds);
                return;
            }

            // This null check comes after the indexing branch because the indexed path has its own
            // check.
            if (products == null)
            {
                return;
            }

            // Agreements are deep-cloned once per call, so anything done to them while filtering
            // and pricing stays in this call's copy.
            IList<ProductTradeAgreement> productTradeAgreements = _personalizedCatalogRepository.GetProductTradeAgreements(supplier).DeepClone();
            if (shouldFilterProduct)
            {
                FilterProducts(supplier, products, productTradeAgreements, notVisibleProductIds);
            }

            foreach (var product in products)
            {
                UpdateProductInformation(supplier, product, true, tradeAgreementValidationModel, productTradeAgreements);
            }
        }

        /// <summary>
        /// Groups pricing agreement items once per call and then gives each product only the items
        /// that apply to it, instead of passing every agreement to every product.
        /// </summary>
        private void UpdateProductsInformationWithIndexing(Supplier supplier, IList<WpProduct> products, bool shouldFilterProduct = true, TradeAgreementValidationModel tradeAgreementValidationModel = null, IList<int> notVisibleProductIds = null)
        {
            if (products.IsNullOrEmpty())
            {
                return;
            }

            IList<ProductTradeAgreement> allProductTradeAgreements = _personalizedCatalogRepository.GetProductTradeAgreements(supplier).DeepClone();

            if (shouldFilterProduct)
            {
                FilterProducts(supplier, products, allProductTradeAgreements, notVisibleProductIds);
            }

            var indexedPriceProducts = new Dictionary<int, IList<WpProductTradeAgreementItem>>();
            var indexedPriceProductGroups = new Dictionary<string, IList<WpProductTradeAgreementItem>>();
            var generalPriceProducts = new List<WpProductTradeAgreementItem>();
            // Only agreements of type "pricing" are indexed. Each agreement's items are first
            // narrowed to those that apply to the selected customer. They are then filed as
            // general, under a product group, or under a product id, checked in that order, so an
            // agreement that has a group is never filed under its product id.
            foreach (var productTradeAgreement in allProductTradeAgreements)
            {
                if (productTradeAgreement.Type != "pricing")
                {
                    continue;
                }

                int productId = productTradeAgreement.ProductId;
                string productGroup = productTradeAgreement.ProductGroup;
                IList<WpProductTradeAgreementItem> productTradeAgreementItems = _tradeAgreementV2.GetProductTradeAgreementItemsBasedOnUser(_session.SelectedCustomer, productTradeAgreement.ProductTradeAgreementItems);

                if (productTradeAgreement.IsApplicableToAllProducts)
                {
                    generalPriceProducts.AddRange(productTradeAgreementItems);
                }
                else if (!String.IsNullOrEmpty(productGroup))
                {
                    // The first list stored for a key is the one that later items are appended to,
                    // so the list returned by the service grows in place.
                    if (indexedPriceProductGroups.ContainsKey(productGroup))
                    {
                        indexedPriceProductGroups[productGroup].AddRange(productTradeAgreementItems);
                    }
                    else
                    {
                        indexedPriceProductGroups.Add(productGroup, productTradeAgreementItems);
                    }
                }
                else if (indexedPriceProducts.ContainsKey(productId))
                {
                    indexedPriceProducts[productId].AddRange(productTradeAgreementItems);
                }
                else
                {
                    indexedPriceProducts.Add(productId, productTradeAgreementItems);
                }
            }

            // Example: items a for product 7, b for group "X" and c for all products. Product 7
            // with groups ["X"] gets [a, b, c], while product 8 with no groups gets only [c].
            foreach (var product in products)
            {
                List<WpProductTradeAgreementItem> productTradeAgreementItems_ = new List<WpProductTradeAgreementItem>();
                int productId = product.Id;
                var productGroups = product.ProductGroups;

                if (indexedPriceProducts.ContainsKey(productId))
                {
                    productTradeAgreementItems_.AddRange(indexedPriceProducts[productId]);
                }

                if (!productGroups.IsNullOrEmpty())
                {
                    foreach (var productGroup_ in productGroups)
                    {
                        if (indexedPriceProductGroups.ContainsKey(productGroup_))
                        {
                            productTradeAgreementItems_.AddRange(indexedPriceProductGroups[productGroup_]);
                        }
                    }
                }

                if (!generalPriceProducts.IsNullOrEmpty())
                {
                    productTradeAgreementItems_.AddRange(generalPriceProducts);
                }

                // Agreements are passed as null here, so pricing uses only the items gathered for
                // this product.
                UpdateProductInformation(supplier, product, true, tradeAgreementValidationModel, null, productTradeAgreementItems_);
            }
        }

        private IList<ProductVisibilities> GetProductVisibilities(Supplier supplier)
        {
            // Prefers the memory-cached visibilities under "product_visibilities". Without that
            // key, it reads them from the catalog repository on each call and does not cache them.
            if (!_memoryCache.ContainsKey("product_visibilities"))
            {
                return _personalizedCatalogRepository.GetProductVisibilities(supplier).ToList();
            }

            return _memoryCache.GetObject("product_visibilities", new List<ProductVisibilities>());
        }

        /// <summary>
        /// Applies only the visibility rules, without the draft, validity or per-user checks, and
        /// then prices what remains. The trade agreement setting picks which rule set runs.
        /// </summary>
        public void UpdateProductsInformationFilterOnlyVisibilities(Supplier supplier, IList<WpProduct> products, TradeAgreementValidationModel tradeAgreementValidationModel = null)
        {
            bool isTradeAgreementEnabled = _settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled == true;
            if (isTradeAgreementEnabled)
            {
                UpdateProductsInformationFilterOnlyVisibilitiesV2(supplier, products, tradeAgreementValidationModel);
            }
            else
            {
                UpdateProductsInformationFilterOnlyVisibilitiesV1(supplier, products);
            }
        }

        private void UpdateProductsInformationFilterOnlyVisibilitiesV1(Supplier supplier, IList<WpProduct> products)
        {
            if (products == null)
            {
                return;
            }
            IList<ProductVisibilities> productVisibilities = GetProductVisibilities(supplier);

            // The loop runs backwards so that RemoveAt does not shift products that are still
            // waiting to be checked.
            for (int i = products.Count - 1; i >= 0; i--)
            {
                var product = products[i];

                IList<int> productTags = _personalizedCatalog.GetTagIdsForThisProduct(product);

                // Visibility records apply when they are keyed by the product id or by one of its
                // tag ids. Default visibility comes from the first applicable record and is true
                // when none applies. The items of all applicable records are pooled for the
                // customer check.
                bool isDefaultVisibility = productVisibilities.Where(x => x.Id == product.Id || productTags.Contains(x.Id))?.FirstOrDefault()?.DefaultVisibility ?? true;

                var applicableProductVisibilities = productVisibilities.Where(x => x.Id == product.Id || productTags.Contains(x.Id))?.SelectMany(x => x.Items)?.ToList();
                applicableProductVisibilities = applicableProductVisibilities ?? new List<WpProductVisibility>();

                if (!_personalizedCatalog.IsProductVisibleToUser(_session.SelectedCustomer, applicableProductVisibilities, isDefaultVisibility))
                {
                    products.RemoveAt(i);
                }
            }

            foreach (var product in products)
            {
                UpdateProductInformation(supplier, product);
            }
        }
        private void UpdateProductsInformationFilterOnlyVisibilitiesV2(Supplier supplier, IList<WpProduct> products, TradeAgreementValidationModel tradeAgreementValidationModel)
        {
            if (products == null)
            {
                return;
            }

            WpUser user = _session.SelectedCustomer;
            var paramModel = new TradeAgreementDependentVariableModel()
            {
                User = user
            };

            // Agreements are cloned once and shared by every visibility check in the loop.
            IList<ProductTradeAgreement> productTradeAgreements = _personalizedCatalogRepository.GetProductTradeAgreements(supplier).DeepClone();

            for (int i = products.Count - 1; i >= 0; i--)
            {
                var product = products[i];
                // One model object is reused across the loop, and only Product changes on each
                // iteration.
                paramModel.Product = product;
                if (!_tradeAgreementV2.IsProductVisible(supplier, paramModel, productTradeAgreements))
                {
                    products.RemoveAt(i);
                }
            }

            foreach (var product in products)
            {
                UpdateProductInformation(supplier, product);
            }
        }

        public void UpdateProductsPurchaseLimit(Supplier supplier, IList<WpProduct> products)
        {
            // Purchase limits need a selected customer, and without one the products are left
            // unchanged. Both trade agreement modes use the unsuffixed service here.
            WpUser user = _session.SelectedCustomer;
            if (user != null)
            {
                _tradeAgreement.AnnotateProductsPurchasedLimits(supplier, user, products);
            }
        }

        private void UpdateAdditionalProductInformation(Supplier supplier, WpProduct product)
        {
            // Additional information needs both a product and a selected customer, and either one
            // missing leaves the product unchanged.
            if (product == null)
            {
                return;
            }

            WpUser user = _session.SelectedCustomer;
            if (user != null)
            {
                _tradeAgreement.AnnotateAdditionalProductInformation(supplier, product, user);
            }
        }

        private void FilterProducts(Supplier supplier, IList<WpProduct> products, IList<ProductTradeAgreement> allProductTradeAgreements = null, IList<int> notVisibleProductIds = null)
        {
            // Removes products in place, and the trade agreement setting picks which rule set
            // runs.
            bool isTradeAgreementEnabled = _settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled == true;
            if (isTradeAgreementEnabled)
            {
                FilterProductsV2(supplier, products, allProductTradeAgreements, notVisibleProductIds);
            }
            else
            {
                FilterProductsV1(supplier, products);
            }
        }

        private void FilterProductsV1(Supplier supplier, IList<WpProduct> products)
        {
            IList<ProductVisibilities> productVisibilities = GetProductVisibilities(supplier);

            for (int i = products.Count - 1; i >= 0; i--)
            {
                var product = products[i];

                IList<int> productTags = _personalizedCatalog.GetTagIdsForThisProduct(product);

                // Here a tag id counts only for records marked as product group visibilities,
                // whereas in the visibilities-only filter any matching tag id counts.
                bool isDefaultVisibility = productVisibilities.Where(x => x.Id == product.Id || (x.IsProductGroupVisibility && productTags.Contains(x.Id)))?.FirstOrDefault()?.DefaultVisibility ?? true;

                var applicableProductVisibilities = productVisibilities.Where(x => x.Id == product.Id || (x.IsProductGroupVisibility && productTags.Contains(x.Id)))?.SelectMany(x => x.Items)?.ToList();
                if (applicableProductVisibilities == null)
                {
                    applicableProductVisibilities = new List<WpProductVisibility>();
                }

                // A product is removed when it is a draft, is not valid now, is hidden from the
                // selected customer by its own data, or is hidden by the visibility records. Any
                // one of these is enough.
                bool isDraftProduct = IsDraftProduct(product);
                bool isProductNotValidNow = !product.IsValidNow();
                bool isProductNotVisibleToUser = !product.IsVisibleToUser(_session.SelectedCustomer);
                bool isProductNotVisibleToUserBasedOnTag = !_personalizedCatalog.IsProductVisibleToUser(_session.SelectedCustomer, applicableProductVisibilities, isDefaultVisibility);

                if (isDraftProduct || isProductNotValidNow || isProductNotVisibleToUser || isProductNotVisibleToUserBasedOnTag)
                {
                    products.RemoveAt(i);
                }
            }
        }

        private void FilterProductsV2(Supplier supplier, IList<WpProduct> products, IList<ProductTradeAgreement> allProductTradeAgreements = null, IList<int> notVisibleProductIds = null)
        {
            WpUser user = _session.SelectedCustomer;
            var paramModel = new TradeAgreementDependentVariableModel()
            {
                User = user
            };

            for (int i = products.Count - 1; i >= 0; i--)
            {
                var product = products[i];

                // The same four tests as V1, but the V2 service decides the rule-based visibility.
                // Removed ids are appended to notVisibleProductIds when the caller supplies that
                // list.
                bool isDraftProduct = IsDraftProduct(product);
                bool isProductNotValidNow = !product.IsValidNow();
                bool isProductNotVisibleToUser = !product.IsVisibleToUser(_session.SelectedCustomer);
                paramModel.Product = product;
                bool isProductNotVisibleToUserBasedOnTag = !_tradeAgreementV2.IsProductVisible(supplier, paramModel, null);

                if (isDraftProduct || isProductNotValidNow || isProductNotVisibleToUser || isProductNotVisibleToUserBasedOnTag)
                {
                    if (notVisibleProductIds != null)
                    {
                        notVisibleProductIds.Add(product.Id);
                    }
                    products.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Filters search hits in place. With trade agreements enabled, the session's selected
        /// customer supplies both visibility and supplier codes, and the user argument is not used.
        /// Otherwise the argument supplies the supplier codes, and the session's customer is used
        /// for visibility.
        /// </summary>
        public void FilterLuceneProducts(Supplier supplier, WpUser user, IList<LuceneSearchResult> searchResults)
        {
            bool isTradeAgreementEnabled = _settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled == true;
            if (isTradeAgreementEnabled)
            {
                FilterLuceneProductsV2(supplier, _session.SelectedCustomer, searchResults);
            }
            else
            {
                FilterLuceneProductsV1(supplier, user, searchResults);
            }
        }

        private void FilterLuceneProductsV1(Supplier supplier, WpUser user, IList<LuceneSearchResult> searchResults)
        {
            var productVisibilities = new List<ProductVisibilities>();
            productVisibilities = _memoryCache.ContainsKey("product_visibilities")
                    ? _memoryCache.GetObject("product_visibilities", productVisibilities)
                    : _personalizedCatalogRepository.GetProductVisibilities(supplier).ToList();

            List<string> suppliers = user?.SupplierCodes?.ToList() ?? new List<string>();

            for (int i = searchResults.Count - 1; i >= 0; i--)
            {
                var searchResult = searchResults[i];

                // Category hits are never filtered out.
                if (searchResult.IsCategory)
                {
                    continue;
                }

                // Tag ids arrive as one space-separated string, so "3 12" becomes [3, 12]. An
                // empty string means no tags.
                var productTags = string.IsNullOrEmpty(searchResult.TagIds) ? new List<int>() : searchResult.TagIds.Split(" ").Select(x => Convert.ToInt32(x)).ToList();

                bool isDefaultVisibility = productVisibilities.Where(x => x.Id == Convert.ToInt32(searchResult.Id) || productTags.Contains(x.Id))?.FirstOrDefault()?.DefaultVisibility ?? true;

                var applicableProductVisibilities = productVisibilities.Where(x => x.Id == Convert.ToInt32(searchResult.Id) || productTags.Contains(x.Id))?.SelectMany(x => x.Items)?.ToList();
                applicableProductVisibilities = applicableProductVisibilities ?? new List<WpProductVisibility>();
                bool isProductIsVisibleToUser = _personalizedCatalog.IsProductVisibleToUser(_session.SelectedCustomer, applicableProductVisibilities, isDefaultVisibility);
                // An empty supplier code list allows every hit. Otherwise the hit's supplier code
                // must appear in the user's list.
                bool isProductSupplierCodesValid = suppliers.IsNullOrEmpty() || (!suppliers.IsNullOrEmpty() && suppliers.Contains(searchResult.SupplierCode));
                if (!isProductIsVisibleToUser || !isProductSupplierCodesValid)
                {
                    searchResults.RemoveAt(i);
                }
            }
        }

        private void FilterLuceneProductsV2(Supplier supplier, WpUser user, IList<LuceneSearchResult> searchResults)
        {
            var paramModel = new TradeAgreementDependentVariableModel()
            {
                User = user
            };

            List<string> suppliers = user?.SupplierCodes?.ToList() ?? new List<string>();
            int resultCount = searchResults.Count;

            IList<ProductTradeAgreement> productTradeAgreements = _personalizedCatalogRepository.GetProductTradeAgreements(supplier).DeepClone();
            for (int i = resultCount - 1; i >= 0; i--)
            {
                var searchResult = searchResults[i];

                if (searchResult.IsCategory)
                {
                    continue;
                }

                int productId = int.Parse(searchResult.Id);
                string productGroup = searchResult.ProductGroups;

                // Builds a minimal product holding only the id, with the groups under the custom
                // field "group", so that the V2 visibility check can run on a search hit without
                // reading the product from the database.
                var product = new WpProduct()
                {
                    Id = productId,
                    CustomFields = new Dictionary<string, string>()
                };
                product.CustomFields.Add("group", productGroup);

                paramModel.Product = product;
                bool isProductIsVisibleToUser = _tradeAgreementV2.IsProductVisible(supplier, paramModel, productTradeAgreements);
                bool isProductSupplierCodesValid = suppliers.IsNullOrEmpty() || (!suppliers.IsNullOrEmpty() && suppliers.Contains(searchResult.SupplierCode));
                if (!isProductIsVisibleToUser || !isProductSupplierCodesValid)
                {
                    searchResults.RemoveAt(i);
                }
            }
        }

        private bool IsDraftProduct(WpProduct product)
        {
            // A product counts as a draft only when its status is exactly the lowercase string
            // "draft".
            return product.Status == "draft";
        }

        public async Task ReloadProductsInOrderAsync(Supplier supplier, IEnumerable<WpOrder> orders)
        {
            // Collects every line item's product id across the orders, with a missing id becoming
            // 0, and refreshes all of them with one fetch. Null orders are skipped.
            List<int> productIds = new List<int>();

            foreach (WpOrder order in orders)
            {
                if (order != null)
                {
                    productIds.AddRange(order?.LineItems?.Select(lineItem => lineItem.ProductId.GetValueOrDefault()));
                }
            }

            await FetchAndCacheProductsAsync(supplier, productIds);
        }
        #endregion

        public IList<WpProduct> FilterBasedOnSupplierCode(IList<string> supplierCodes, IList<WpProduct> originalList)
        {
            // Null or empty codes return the same list instance, unfiltered. Otherwise a new list
            // keeps only the products whose supplier code is listed.
            if (supplierCodes == null || !supplierCodes.Any())
            {
                return originalList;
            }
            return originalList.Where(x => supplierCodes.Contains(x.SupplierCode)).ToList();
        }

        #region Product License

        public async Task<IList<ProductLicenseTypeModel>> FetchAndCacheProductLicenseTypeAsync(Supplier supplier, bool isForced = false)
        {
            try
            {
                // Disabled licensing returns an empty list, and offline mode reads the local copy
                // without contacting the server. Any exception outside the refresh also gives an
                // empty list.
                if (!_settings.CloudSettings.Product.EnableProductLicense)
                {
                    return new List<ProductLicenseTypeModel>();
                }
                var productLicenseTypeList = new List<ProductLicenseTypeModel>();
                var productLicenseList = new List<ProductLicenseTypeModel>();

                bool isDataFetched = false;

                // if user is offline, product license will get from local database
                if (!_settings.IsOnline())
                {
                    return _database.GetAll<ProductLicenseTypeModel>(supplier.Subdomain);
                }

                // The cooldown key includes the supplier name, so each supplier's license types
                // refresh independently.
                var cachedKey = $"productLicenseType_{supplier.Name}";

                await _cooldown.Run(supplier, cachedKey, async () =>
                {
                    try
                    {
                        // The flag is set before the call and cleared by the catch, so it ends
                        // true only when the fetch and both writes succeed. If the cooldown skips
                        // the action, the flag stays false and the local copy is read instead.
                        isDataFetched = true;
                        IList<ProductLicenseTypeModel> result = await _fetch.GetProductLicenseTypeAsync(supplier);
                        productLicenseTypeList.AddRange(result);

                        // The fetched types are stored in settings and replace the stored set in
                        // the database.
                        _settings.SetAllAvailableProductLicenses(supplier, result);
                        _database.ReplaceAll(supplier.Subdomain, result);
                    }
                    catch
                    {
                        isDataFetched = false;
                    }
                }, 30, isForced);

                if (isDataFetched)
                {
                    return productLicenseTypeList;
                }

                return _database.GetAll<ProductLicenseTypeModel>(supplier.Subdomain);
            }
            catch
            {
                return new List<ProductLicenseTypeModel>();
            }
        }

        public async Task<ProductLicenseModel> PostCreateProductLicenseAsync(Supplier supplier, WpUser selectedUser, ProductLicenseModel productLicense)
        {
            try
            {
                // Creates the license on the server and appends the response to the customer's
                // license list, then saves the customer locally and makes it the session's
                // selected customer. A null response is thrown and caught here like any other
                // failure, so callers get null whenever anything fails.
                var taskResponse = await _fetch.PostCreateProductLicenseAsync(supplier, productLicense);

                if (taskResponse == null)
                {
                    throw new InvalidOperationException(AppResource.DeleteProductLicenseErrorMessage);
                }
                if (selectedUser.ProductLicense.IsNullOrEmpty())
                {
                    selectedUser.ProductLicense = new List<ProductLicenseModel>();
                }

                selectedUser.ProductLicense.Add(taskResponse);

                _user.AddOrUpdateUserToLocalDatabase(supplier, selectedUser);
                _session.SetSelectedCustomer(selectedUser);

                return taskResponse;
            }
            catch
            {
                return null;
            }
        }

        public async Task<ProductLicenseModel> PostUpdateProductLicenseAsync(Supplier supplier, WpUser selectedUser, int productLicenseId, ProductLicenseModel productLicense)
        {
            try
            {
                // Any failure, including a null response, returns null, and in that case the
                // customer is left as it was.
                var taskResponse = await _fetch.PostUpdateProductLicenseAsync(supplier, productLicenseId, productLicense);

                if (taskResponse == null)
                {
                    throw new InvalidOperationException(AppResource.DeleteProductLicenseErrorMessage);
                }

                if (selectedUser.ProductLicense.IsNullOrEmpty())
                {
                    selectedUser.ProductLicense = new List<ProductLicenseModel>();
                }

                // Replaces the license that has the same id with a new instance built from the
                // response, or appends the response when no license has that id. For example,
                // licenses [1, 2, 3] with response id 2 replace the middle entry, while response
                // id 4 gives [1, 2, 3, 4].
                var productLicenseModels = selectedUser.ProductLicense.ToList();

                var currentProductLicenseIndex = productLicenseModels.FindIndex(i => i.Id == taskResponse.Id);

                if (currentProductLicenseIndex != -1)
                {
                    productLicenseModels[currentProductLicenseIndex] = new ProductLicenseModel(taskResponse);
                }
                else
                {
                    productLicenseModels.Add(taskResponse);
                }

                // The list is rebuilt through Clear and AddRange, so the customer keeps the same
                // list object rather than receiving a new one.
                selectedUser.ProductLicense.Clear();
                selectedUser.ProductLicense.AddRange(productLicenseModels);

                _user.AddOrUpdateUserToLocalDatabase(supplier, selectedUser);
                _session.SetSelectedCustomer(selectedUser);

                return taskResponse;

            }
            catch
            {
                return null;
            }
        }

        public async Task DeleteProductLicenseAsync(Supplier supplier, WpUser selectedUser, int productLicenseId)
        {
            try
            {
                // On success, the license is removed from the customer's list by the id that was
                // requested, and an unknown id leaves the list as it is. The customer is then
                // saved and set in the session.
                ProductLicenseModel taskResponse = await _fetch.DeleteProductLicenseAsync(supplier, productLicenseId);

                if (taskResponse == null)
                {
                    throw new InvalidOperationException(AppResource.DeleteProductLicenseErrorMessage);
                }

                var productLicenseModels = selectedUser.ProductLicense.ToList();

                var currentProductLicenseIndex = productLicenseModels.FindIndex(i => i.Id == productLicenseId);

                if (currentProductLicenseIndex != -1)
                {
                    productLicenseModels.RemoveAt(currentProductLicenseIndex);
                }

                selectedUser.ProductLicense.Clear();
                selectedUser.ProductLicense.AddRange(productLicenseModels);

                _user.AddOrUpdateUserToLocalDatabase(supplier, selectedUser);
                _session.SetSelectedCustomer(selectedUser);
            }
            catch
            {
                // On any failure, including a null response, the customer is fetched again from
                // the server. If that fetch returns null, an InvalidOperationException reaches the
                // caller.
                var user = await _user.FetchAndCacheUserAsync(supplier, selectedUser.Id);

                if (user == null)
                {
                    throw new InvalidOperationException(AppResource.DeleteProductLicenseErrorMessage);
                }

                // The server's license list is assigned rather than merged, so local entries that
                // the server no longer holds disappear.
                selectedUser.ProductLicense = user.ProductLicense;

                _user.AddOrUpdateUserToLocalDatabase(supplier, selectedUser);
                _session.SetSelectedCustomer(selectedUser);
            }
        }

        #endregion
    }
}
