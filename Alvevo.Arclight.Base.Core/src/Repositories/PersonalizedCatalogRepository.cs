/*
 * Downloads a supplier's price books, product and category visibilities, trade agreements and
 * purchase limits, reshapes them, and keeps them in the memory cache and the supplier's local
 * database. Each FetchAndCache method runs its work through the cooldown service under a fixed
 * key. The work stores the result twice: in memory under a string key, and in the database under
 * the supplier's subdomain. The Get methods read these stores back, and most of them use the same
 * memory keys, so a writer and its reader must agree on the key. Trade agreements take one of
 * several paths, chosen by cloud settings: V1 grouping, V2 with separately fetched items, or V2
 * with per-product indexing.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using LiteDB;
using Alvevo.Arclight.Base.Core.Models.Adapter;
using System;
using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.Models.Transformer;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    /// <summary>
    /// All the stores this class writes are partitioned by Supplier.Subdomain in the database.
    /// Memory cache keys do not include the supplier, so the cached lists hold whichever supplier
    /// was fetched or loaded last.
    /// </summary>
    public class PersonalizedCatalogRepository : IPersonalizedCatalogRepository
    {
        private readonly ICooldownService _cooldown;
        private readonly IDatabaseService _database;
        private readonly IFetchService _fetch;
        private readonly IMemoryCacheService _memoryCache;
        private readonly ISettingsService _settingsService;
        private readonly IFastPreferencesService _fastPreferencesService;
        private readonly IPaginationService _paginationService;
        public PersonalizedCatalogRepository(ICooldownService cooldown, IDatabaseService database, IFetchService fetch, IMemoryCacheService memoryCache, ISettingsService settingsService, IFastPreferencesService fastPreferencesService, IPaginationService paginationService)
        {
            _cooldown = cooldown;
            _database = database;
            _fetch = fetch;
            _memoryCache = memoryCache;
            _settingsService = settingsService;
            _fastPreferencesService = fastPreferencesService;
            _paginationService = paginationService;
        }

        /// <summary>
        /// Fetches the flat price book rows and stores one ProductPriceBook per product.
        /// GetPriceBooks and GetPriceBookItems later read these under the "price_book" key.
        /// </summary>
        public async Task FetchAndCachePriceBookAsync(Supplier supplier, bool isForced = false)
        {
            // When the settings say price books are downloaded manually, nothing happens unless
            // the caller forces it.
            if (!_settingsService.CloudSettings.SettingsCatalog.DownloadPriceBookManually || isForced)
            {
                // The work runs through the cooldown service under this key string, with a
                // 30-minute cooldown and the forced flag passed through.
                await _cooldown.Run(supplier, "price_book_20201115", async () =>
                {
                    var fetchedData = await _fetch.GetPriceBookFromCachedApiAsync(supplier);
                    // Groups rows by ProductId. For example, rows for products 7, 7 and 9 become
                    // two price books: product 7 with two items and product 9 with one.
                    var priceBooks = fetchedData
                                            .GroupBy(x => x.ProductId).Select(x => new ProductPriceBook { ProductId = x.Key, Items = x.ToList() })
                                            .ToList();

                    // This key must match the one GetPriceBooks reads, or readers fall back to the
                    // database loader.
                    _memoryCache.SetObject("price_book", priceBooks);
                    _database.ReplaceAll(supplier.Subdomain, priceBooks);

                }, cooldownMinutes: 30, isForced: isForced);
            }
        }

        /// <summary>
        /// Builds product visibilities by merging the visibility rows from the API with rows
        /// converted from the currently effective trade agreements. It then groups the merged rows
        /// per product or product group and stores them under "product_visibilities".
        /// </summary>
        public async Task FetchAndCacheProductVisibilitiesAsync(Supplier supplier, bool isForced = false)
        {
            await _cooldown.Run(supplier, "product_visibilities_20210414", async () =>
            {
                var fetchedData = await _fetch.GetProductVisibilitiesAsync(supplier);
                // Materialised into a List so the rows converted from trade agreements can be
                // appended to it.
                var APIData = fetchedData.ToList();

                var wpProductTradeAgreementToProductVisibilities = new WpProductTradeAgreementToProductVisibilities();

                // Only agreements whose date window includes the current time come back from this
                // call.
                var wpProductTradeAgreements = await GetProductTradeAgreementsFromApiAsync(supplier);

                foreach (var wpProductTradeagreement in wpProductTradeAgreements)
                {
                    if (wpProductTradeagreement == null)
                    {
                        return;
                    }

                    var productVisibilities = wpProductTradeAgreementToProductVisibilities.ConvertTo(wpProductTradeagreement);

                    if (!productVisibilities.IsNullOrEmpty())
                    {
                        APIData.AddRange(productVisibilities);
                    }
                }

                // A row's group key is its ProductId, or its GroupTagId when it has no ProductId.
                // Product entries and group entries therefore share one Id space in the result.
                var productvisibilityLists = APIData
                                        .GroupBy(x => x.ProductId ?? x.GroupTagId)
                                        .Select(x => new ProductVisibilities
                                        {
                                            Id = x.Key.Value,
                                            Items = x.ToList(),
                                            DefaultVisibility = x.FirstOrDefault()?.DefaultVisibility ?? true,
                                            IsProductGroupVisibility = x.FirstOrDefault().GroupTagId != null,
                                        })
                                        .ToList();

                _memoryCache.SetObject("product_visibilities", productvisibilityLists);
                _database.ReplaceAll(supplier.Subdomain, productvisibilityLists);
            }, cooldownMinutes: 30, isForced: isForced);
        }


        /// <summary>
        /// Both callers pass no pagination argument, so a fresh PaginationParameter is created
        /// here. Its Limit is always overwritten with -1, even when a caller supplies one.
        /// </summary>
        private async Task<IList<WpProductTradeAgreement>> GetProductTradeAgreementsFromApiAsync(Supplier supplier, PaginationParameter paginationParameter = null)
        {
            try
            {
                if (paginationParameter == null) paginationParameter = new PaginationParameter();

                paginationParameter.Limit = -1;

                // The V2 fetch takes the pagination parameter. The V1 fetch does not, so the
                // parameter only matters when trade agreements are enabled.
                var productTradeagreements = _settingsService?.CloudSettings?.Site?.TradeAgreement?.IsEnabled ?? false
                ? await _fetch.GetProductTradeAgreementsV2Async(supplier, paginationParameter)
                : await _fetch.GetProductTradeAgreementsAsync(supplier);

                // A null response is treated as no agreements, so the date filter below never runs
                // on null.
                if (productTradeagreements == null) productTradeagreements = new List<WpProductTradeAgreement>();

                var productTradeagreementEffective = new List<WpProductTradeAgreement>();

                foreach (var productTradeagreement in productTradeagreements)
                {
                    // Drops agreements that have not started yet or that have already ended.
                    if (IsTradeAgreementDateEffective(productTradeagreement))
                    {
                        productTradeagreementEffective.Add(productTradeagreement);
                    }
                }

                return productTradeagreementEffective;
            }
            catch (Exception e)
            {
                // The exception is logged and then rethrown, so the failure still reaches the
                // cooldown work and the FetchAndCache caller, and nothing is cached.
                PrintingService.PrintDebugInfo(e);
                throw;
            }
        }

        private async Task<List<WpProductTradeAgreementItem>> GetProductTradeAgreementItemsFromApiAsync(Supplier supplier, PaginationParameter paginationParameter)
        {
            try
            {
                // V2 agreements arrive without their items, which are fetched here through the
                // pagination service. The agreements and items are joined later by the
                // transformer.
                var tradeAgreementItems = await _paginationService.GetProductTradeAgreementItemsFromApiPaginationAsync(supplier, paginationParameter);

                // A null or empty result becomes a new empty list, so the transformer never
                // receives null.
                return tradeAgreementItems.IsNullOrEmpty() ? new List<WpProductTradeAgreementItem>() : tradeAgreementItems.ToList();
            }
            catch (Exception e)
            {
                PrintingService.PrintDebugInfo(e);
                throw;
            }
        }

        /// <summary>
        /// Both comparisons are strict, so an agreement is still effective at exactly its StartsAt
        /// or EndsAt instant. A missing bound means no limit on that side. For example, StartsAt
        /// null and EndsAt yesterday gives false, while both null gives true. The variable
        /// userRegisterDate holds the current UTC time.
        /// </summary>
        private bool IsTradeAgreementDateEffective(WpProductTradeAgreement tradeAgreement)
        {
            var userRegisterDate = DateTime.UtcNow;

            // Check if the current trade agreement is effective (valid)

            if (tradeAgreement.StartsAt.HasValue && userRegisterDate < tradeAgreement.StartsAt.Value)
            {
                // trade agreement is not valid, does not start yet
                return false;
            }
            else if (tradeAgreement.EndsAt.HasValue && userRegisterDate > tradeAgreement.EndsAt.Value)
            {
                // trade agreement is not valid, expired
                return false;
            }

            return true;
        }

        private static string GetProductTradeAgreementsKey(Supplier supplier)
        {
            return "GetProductTradeAgreementsKey" + supplier.Subdomain;
        }

        /// <summary>
        /// Chooses the trade-agreement path from settings. When trade agreements are enabled it
        /// uses the V2 path; otherwise it uses V1.
        /// </summary>
        public async Task FetchAndCacheProductTradeAgreementsAsync(Supplier supplier, bool isForced = false, bool isFromSyncManager = false)
        {
            var explicitDownload = _settingsService?.CloudSettings?.Site?.TradeAgreement?.MobileExplicitDownload ?? false;

            if (_settingsService?.CloudSettings?.Site?.TradeAgreement?.IsEnabled ?? false)
            {
                // With MobileExplicitDownload on, V2 data is only fetched when the sync manager
                // calls. Every other caller returns here without doing anything, including the
                // forced refresh in UpdateMinimumStockHoldingsToLocalDatabaseAsync. The V1 path
                // does not check this flag.
                if (explicitDownload && !isFromSyncManager)
                {
                    return;
                }

                await FetchAndCacheProductTradeAgreementsV2Async(supplier, isForced);
            }
            else
            {
                await FetchAndCacheProductTradeAgreementsV1Async(supplier, isForced);
            }
        }

        private async Task FetchAndCacheProductTradeAgreementsV1Async(Supplier supplier, bool isForced = false)
        {
            // V1 and V2 use different cooldown keys, so a cooldown on one path does not apply to
            // the other.
            await _cooldown.Run(supplier, "product_trade_agreements", async () =>
            {
                var productTradeAgreements = new List<ProductTradeAgreement>();

                var fetchedData = await GetProductTradeAgreementsFromApiAsync(supplier);

                productTradeAgreements = GetProductTradeAgreementsV1(fetchedData);

                // V1 stores its result under "product_trade_agreements". GetProductTradeAgreements
                // only reads this key while trade agreements are disabled.
                _memoryCache.SetObject("product_trade_agreements", productTradeAgreements);
                _database.ReplaceAll(supplier.Subdomain, productTradeAgreements);
            }, cooldownMinutes: 30, isForced: isForced);
        }

        private async Task FetchAndCacheProductTradeAgreementsV2Async(Supplier supplier, bool isForced = false)
        {
            await _cooldown.Run(supplier, "product_trade_agreements_pagination", async () =>
            {
                var productTradeAgreements = new List<ProductTradeAgreement>();
                var productTradeAgreementItems = new List<WpProductTradeAgreementItem>();

                // Fetches the effective agreements and then all agreement items.
                // GetProductTradeAgreementsV2 pairs each agreement with its matching items.
                var fetchedData = await GetProductTradeAgreementsFromApiAsync(supplier);

                productTradeAgreementItems = await GetProductTradeAgreementItemsFromApiAsync(supplier, new PaginationParameter());

                productTradeAgreements = GetProductTradeAgreementsV2(fetchedData, productTradeAgreementItems);

                // V2 stores its result under "product_trade_agreements_v2", the key
                // GetProductTradeAgreements picks while trade agreements are enabled.
                _memoryCache.SetObject("product_trade_agreements_v2", productTradeAgreements);
                _database.ReplaceAll(supplier.Subdomain, productTradeAgreements);
            }, cooldownMinutes: 30, isForced: isForced);
        }

        /// <summary>
        /// Without MobileIndexing, produces one entry per agreement that has at least one matching
        /// item, and keeps the agreement's own Id. Null agreements and agreements without items are
        /// skipped. A null or empty input gives an empty list.
        /// </summary>
        private List<ProductTradeAgreement> GetProductTradeAgreementsV2(IList<WpProductTradeAgreement> wpProductTradeAgreements, IList<WpProductTradeAgreementItem> wpProductTradeAgreementItems)
        {
            if (_settingsService?.CloudSettings?.Site?.TradeAgreement?.MobileIndexing ?? false)
            {
                // Indexing produces entries with renumbered Ids and the agreement Id stored in
                // TradeAgreementId, so this switch changes the shape of the stored records.
                return GetProductTradeAgreementsV2WithIndexing(wpProductTradeAgreements, wpProductTradeAgreementItems);
            }

            var wpProductTradeAgreementTransformer = new WpProductTradeAgreementTransformer();
            var productTradeAgreementList = new List<ProductTradeAgreement>();

            if (wpProductTradeAgreements.IsNullOrEmpty()) return productTradeAgreementList;

            foreach (var wpProductTradeAgreement in wpProductTradeAgreements)
            {
                if (wpProductTradeAgreement == null) continue;

                var productTradeAgreementItems = wpProductTradeAgreementTransformer.ToProductTradeAgreementItemList(wpProductTradeAgreement, wpProductTradeAgreementItems);

                if (productTradeAgreementItems.IsNullOrEmpty()) continue;

                var productTradeAgreement = new ProductTradeAgreement
                {
                    Id = wpProductTradeAgreement.Id,
                    Type = wpProductTradeAgreement.Type,
                    ProductTradeAgreementItems = productTradeAgreementItems
                };

                productTradeAgreementList.Add(productTradeAgreement);
            }

            return productTradeAgreementList;
        }

        /// <summary>
        /// Splits each "pricing" agreement into one entry per product, one per product group and
        /// one catch-all entry. Every other type stays as a single entry. For example, pricing
        /// items A and B for product 5, C for group "g1" and D with neither become three entries:
        /// product 5 [A, B], group g1 [C] and a catch-all [D].
        /// </summary>
        private List<ProductTradeAgreement> GetProductTradeAgreementsV2WithIndexing(IList<WpProductTradeAgreement> wpProductTradeAgreements, IList<WpProductTradeAgreementItem> wpProductTradeAgreementItems)
        {
            var wpProductTradeagreementTransformer = new WpProductTradeAgreementTransformer();
            var productTradeAgreementList = new List<ProductTradeAgreement>();

            if (wpProductTradeAgreements.IsNullOrEmpty()) return productTradeAgreementList;

            try
            {
                foreach (var wpProductTradeAgreement in wpProductTradeAgreements)
                {
                    if (wpProductTradeAgreement == null) continue;

                    var productTradeAgreementItems = wpProductTradeagreementTransformer.ToProductTradeAgreementItemList(wpProductTradeAgreement, wpProductTradeAgreementItems);

                    if (productTradeAgreementItems.IsNullOrEmpty()) continue;

                    // Only the "pricing" type is split. The comparison is exact and
                    // case-sensitive.
                    if (wpProductTradeAgreement.Type == "pricing")
                    {
                        var pProductTradeAgreementItemMap = new Dictionary<int, IList<WpProductTradeAgreementItem>>();
                        var pProductGroupTradeAgreementItemMap = new Dictionary<string, IList<WpProductTradeAgreementItem>>();
                        var pCatchAllPricingGroupTradeAgreementItems = new List<WpProductTradeAgreementItem>();

                        foreach (var productTradeAgreementItem in productTradeAgreementItems)
                        {
                            var productId = productTradeAgreementItem.ProductId;
                            var productGroup = productTradeAgreementItem.ProductGroup;

                            // if the product id and product group are both empty, it must be apply to all pricing group
                            if (productId == null)
                            {
                                if (productGroup == null)
                                {
                                    pCatchAllPricingGroupTradeAgreementItems.Add(productTradeAgreementItem);
                                    continue;
                                }
                                else
                                {
                                    if (pProductGroupTradeAgreementItemMap.ContainsKey(productGroup))
                                    {
                                        pProductGroupTradeAgreementItemMap[productGroup].Add(productTradeAgreementItem);
                                    }
                                    else
                                    {
                                        pProductGroupTradeAgreementItemMap.Add(productGroup, new List<WpProductTradeAgreementItem> { productTradeAgreementItem });
                                    }
                                }
                            }
                            else
                            {
                                // Items for the same product within one agreement are collected
                                // into one list, so each product yields at most one entry per
                                // agreement.
                                var key = (int)productId;

                                if (pProductTradeAgreementItemMap.ContainsKey(key))
                                {
                                    pProductTradeAgreementItemMap[key].Add(productTradeAgreementItem);
                                }
                                else
                                {
                                    pProductTradeAgreementItemMap.Add(key, new List<WpProductTradeAgreementItem> { productTradeAgreementItem });
                                }
                            }
                        }

                        // add product items to list
                        foreach (var item in pProductTradeAgreementItemMap)
                        {
                            var productTradeAgreement = new ProductTradeAgreement
                            {
                                TradeAgreementId = wpProductTradeAgreement.Id,
                                Type = wpProductTradeAgreement.Type,
                                ProductId = item.Key,
                                ProductTradeAgreementItems = item.Value
                            };

                            productTradeAgreementList.Add(productTradeAgreement);
                        }

                        // add product group items to list
                        foreach (var item in pProductGroupTradeAgreementItemMap)
                        {
                            var productTradeAgreement = new ProductTradeAgreement
                            {
                                TradeAgreementId = wpProductTradeAgreement.Id,
                                Type = wpProductTradeAgreement.Type,
                                ProductGroup = item.Key,
                                ProductTradeAgreementItems = item.Value
                            };

                            productTradeAgreementList.Add(productTradeAgreement);
                        }

                        // add catch-all items to list
                        if (!pCatchAllPricingGroupTradeAgreementItems.IsNullOrEmpty())
                        {
                            var productTradeAgreement = new ProductTradeAgreement
                            {
                                TradeAgreementId = wpProductTradeAgreement.Id,
                                Type = wpProductTradeAgreement.Type,
                                IsApplicableToAllProducts = true,
                                ProductTradeAgreementItems = pCatchAllPricingGroupTradeAgreementItems
                            };

                            productTradeAgreementList.Add(productTradeAgreement);
                        }
                    }
                    else if (!productTradeAgreementItems.IsNullOrEmpty())
                    {
                        var productTradeAgreement = new ProductTradeAgreement
                        {
                            TradeAgreementId = wpProductTradeAgreement.Id,
                            Type = wpProductTradeAgreement.Type,
                            ProductTradeAgreementItems = productTradeAgreementItems
                        };

                        productTradeAgreementList.Add(productTradeAgreement);
                    }
                }

                // Ids are reassigned 1, 2, 3 and so on in list order. One agreement can produce
                // several entries with the same TradeAgreementId, and this gives each entry its
                // own Id. The numbering depends on the order of agreements and of the
                // dictionaries.
                var counter = 1;
                foreach (var productTradeAgreement in productTradeAgreementList)
                {
                    productTradeAgreement.Id = counter++;
                }

                return productTradeAgreementList;
            }
            catch (Exception)
            {
                // Any exception during indexing yields an empty list. The caller then caches and
                // stores that empty list as the result.
                return new List<ProductTradeAgreement>();
            }
        }

        /// <summary>
        /// V1 converts each agreement into personalized products, then groups them by EffectiveId.
        /// The result is one ProductTradeAgreement per EffectiveId, holding all the products that
        /// share it.
        /// </summary>
        private List<ProductTradeAgreement> GetProductTradeAgreementsV1(IList<WpProductTradeAgreement> wpProductTradeAgreements)
        {
            var wpProductTradeAgreementToPersonalizedProducts = new WpProductTradeAgreementToPersonalizedProducts();
            var personalizedProducts = new List<PersonalizedProduct>();

            foreach (var wpProductTradeAgreement in wpProductTradeAgreements)
            {
                if (wpProductTradeAgreement == null) continue;

                // For "minimum_stock_holding" agreements, each rule's Users list is rewritten in
                // place. Users whose Value is null, or whose inner Value is the string "0", are
                // removed before conversion.
                if (wpProductTradeAgreement.Type == "minimum_stock_holding")
                {
                    foreach (var wpRule in wpProductTradeAgreement.Rules)
                    {
                        wpRule.Users = wpRule.Users.Where((user) => user.Value != null && user.Value.Value != "0").ToList();
                    }
                }

                var convertedPersonalizedProducts = wpProductTradeAgreementToPersonalizedProducts.ConvertTo(wpProductTradeAgreement);

                // Agreements that convert to nothing add no products, so they appear in no group.
                if (convertedPersonalizedProducts.IsNullOrEmpty()) continue;

                personalizedProducts.AddRange(convertedPersonalizedProducts);
            }

            var personalizedProductGroups = personalizedProducts.GroupBy(i => i.EffectiveId);

            return personalizedProductGroups.Select(g => new ProductTradeAgreement
            {
                Id = g.Key,
                Items = g.ToList()
            }).ToList();
        }

        /// <summary>
        /// Without a user nothing is fetched. The cooldown key combines the user Id and the
        /// caller's key, for example user 12 with key "cart" gives
        /// "product_purchase_limits_12cart". Each user and key pair therefore has its own cooldown.
        /// </summary>
        public async Task FetchAndCacheProductPurchaseLimitsAsync(Supplier supplier, WpUser user, string key, IEnumerable<int> productIds, bool isForced = false)
        {
            if (user == null) return;

            await _cooldown.Run(supplier, $"product_purchase_limits_{user.Id}{key}", async () =>
            {
                // add these products to local db
                var itemsFromApi = await _fetch.GetProductTradeAgreementsPurchaseLimitProductsAsync(supplier, user.Id, productIds);

                foreach (var item in itemsFromApi)
                {
                    AnnotatePurchaseLimit(item, user);
                }

                // Purchase limits go only to the database, through Upsert rather than ReplaceAll,
                // and are not put in the memory cache. GetProductPurchaseLimits reads them from
                // the database.
                _database.Upsert(supplier.Subdomain, itemsFromApi);
            }, cooldownMinutes: 30, isForced: isForced);
        }

        private void AnnotatePurchaseLimit(WpProductPurchaseLimit item, WpUser user)
        {
            // CustomerUserId must be set, because GetProductPurchaseLimits filters on it.
            item.CustomerUserId = user.Id;
            item.Id = item.GenerateUniqueId();
        }

        public async Task FetchAndCacheCategoryVisibilitiesAsync(Supplier supplier, bool isForced = false)
        {
            await _cooldown.Run(supplier, "category_visibilities", async () =>
            {
                var fetchedData = await _fetch.GetCategoryVisibilitiesAsync(supplier);

                // Category visibilities are cached as fetched, without any grouping.
                _memoryCache.SetObject("category_visibilities", fetchedData);
                _database.ReplaceAll(supplier.Subdomain, fetchedData);
            }, cooldownMinutes: 30, isForced: isForced);
        }

        public IList<ProductPriceBook> GetPriceBooks(Supplier supplier)
        {
            // The memory key and the empty default match what FetchAndCachePriceBookAsync writes.
            // The loader reads every stored record (skip 0, take int.MaxValue) from the supplier's
            // database.
            return _memoryCache.UpdateMemoryFromDb("price_book", new List<ProductPriceBook>(), () =>
            {
                var query = LiteDbQueryBuilder.NewQuery();
                return _database.Get<ProductPriceBook>(supplier.Subdomain, query.ToQuery(), 0, int.MaxValue);
            });
        }

        public IList<WpPriceBookItem> GetPriceBookItems(Supplier supplier, int productId)
        {
            // A linear search over all price books. An unknown product gives an empty list rather
            // than null.
            var priceBook = GetPriceBooks(supplier).FirstOrDefault(x => x.ProductId == productId);

            if (priceBook == null)
            {
                return new List<WpPriceBookItem>();
            }

            return priceBook.Items;
        }

        public IList<WpProductVisibility> GetProductVisibilities(Supplier supplier, int productId)
        {
            // Prefers the memory cache when the key exists. Otherwise it looks the record up by Id
            // in the database. Either way the result is null when no entry matches.
            if (_memoryCache.ContainsKey("product_visibilities"))
            {
                return _memoryCache.GetObject("product_visibilities", new List<ProductVisibilities>()).FirstOrDefault((x) => x.Id == productId)?.Items;
            }
            else
            {
                return _database.GetById<ProductVisibilities>(supplier.Subdomain, productId)?.Items;
            }
        }

        public IList<ProductTradeAgreement> GetProductTradeAgreements(Supplier supplier)
        {
            // The key follows the same IsEnabled flag that
            // FetchAndCacheProductTradeAgreementsAsync uses to pick V2 or V1. Reader and writer
            // agree while that setting stays the same.
            var key = (_settingsService?.CloudSettings?.Site?.TradeAgreement?.IsEnabled ?? false) ? "product_trade_agreements_v2" : "product_trade_agreements";
            return _memoryCache.UpdateMemoryFromDb(key, new List<ProductTradeAgreement>(), () =>
            {
                return _database.GetAll<ProductTradeAgreement>(supplier.Subdomain);
            });
        }
        public IList<WpProductPurchaseLimit> GetProductPurchaseLimits(Supplier supplier, int? userId, IEnumerable<int> productIds)
        {
            // Without a user Id there is no owner to match, so an empty list is returned.
            if (!userId.HasValue) return new List<WpProductPurchaseLimit>();

            var query = LiteDbQueryBuilder.NewQuery();

            // Loads every stored purchase limit for the supplier, then filters in memory by user
            // and by the requested product Ids.
            return _database.Get<WpProductPurchaseLimit>(supplier.Subdomain, query.ToQuery(), 0, int.MaxValue).Where((i) => i.CustomerUserId == userId && productIds.Contains(i.ProductId)).ToList();
        }

        public IList<ProductVisibilities> GetProductVisibilities(Supplier supplier)
        {
            // Unlike GetProductVisibilities(supplier, productId), this overload returns the whole
            // grouped list and refreshes the memory cache through UpdateMemoryFromDb.
            return _memoryCache.UpdateMemoryFromDb("product_visibilities", new List<ProductVisibilities>(), () =>
            {
                var query = LiteDbQueryBuilder.NewQuery();

                return _database.Get<ProductVisibilities>(supplier.Subdomain, query.ToQuery(), 0, int.MaxValue);
            });
        }

        public IList<WpCategoryVisibility> GetCategoryVisibilities(Supplier supplier)
        {
            return _memoryCache.UpdateMemoryFromDb("category_visibilities", new List<WpCategoryVisibility>(), () =>
            {
                var query = LiteDbQueryBuilder.NewQuery();

                return _database.Get<WpCategoryVisibility>(supplier.Subdomain, query.ToQuery(), 0, int.MaxValue);
            });
        }

        public async Task UpdateMinimumStockHoldingsAsync(Supplier supplier, int userId, IList<WpMinimumStockHoldingItem> items)
        {
            // The new holdings are posted first, then the local trade agreements are refetched.
            // The local copy is refreshed only after the post has finished.
            await _fetch.PostMinimumStockHoldingsAsync(supplier, userId, items);

            await UpdateMinimumStockHoldingsToLocalDatabaseAsync(supplier);
        }

        /// <summary>
        /// Fetch the minimum stock holdings again from API. Then update the local database.
        /// 
        /// This update the product stock holding amount value (editable).
        /// </summary>
        /// <param name="supplier"></param>
        /// <returns></returns>
        private async Task UpdateMinimumStockHoldingsToLocalDatabaseAsync(Supplier supplier)
        {
            // Forces a refetch that bypasses the cooldown. Because isFromSyncManager stays false,
            // nothing is fetched when trade agreements are enabled and MobileExplicitDownload is
            // on.
            await FetchAndCacheProductTradeAgreementsAsync(supplier, isForced: true);
        }
    }
}
