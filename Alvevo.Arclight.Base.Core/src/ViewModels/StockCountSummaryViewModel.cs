/*
 * Backs the stock count summary screen for one branch, showing counted items either from the local
 * stock count cart (an open count that can be approved) or from a stored stock count event
 * (read-only history). Initialize copies the navigation parameter into state and builds the filter
 * set. ViewAppeared then loads rows, either from the cart directly or, for history, by fetching
 * the supervisor, the event's items and their products, with reactive subscriptions turning each
 * newly assigned list into row view models. A further subscription on Items recomputes the
 * zero-count warning and the totals whenever the row list is replaced. ApplyFilters derives
 * FilteredItems from Items through the filters in collection order and then sorts it, while
 * ApproveAsync uploads damage photos, submits and ends the event, updates local inventory and
 * clears the cart.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.ViewModels;
using ReactiveUI;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.SharedLibrary.ExtensionMethods;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class StockCountSummaryViewModel : BaseViewModel<StockCountSummaryParameter>
    {
        /// <summary>
        /// Codes of the sort-by options. PopulateFilters attaches them to the options and
        /// SortFilteredItemsBySelectedMethod switches on them, so both must use these same
        /// constants.
        /// </summary>
        const string DefaultSortCode = "DefaultSort";
        const string DamagedQuantitySortCode = "DamagedQuantitySort";
        const string PriceSortCode = "PriceSort";
        const string QuantityVarianceSortCode = "QuantityVarianceSort";

        readonly IUserRepository _userRepository;
        readonly ICartService _cart;
        readonly IProductIntegrityService _productIntegrity;
        readonly IStockCountService _stockCount;
        readonly IFetchService _fetch;
        readonly IProductRepository _productRepository;
        /// <summary>
        /// Key of the local cart holding this branch's counted lines, built in Initialize from the
        /// branch id.
        /// </summary>
        string _cartName;

        /// <summary>
        /// Complete row list for the screen. ApplyFilters always starts from this list, so
        /// narrowing the view never loses rows.
        /// </summary>
        ObservableCollection<StockCountSummaryItemViewModel> _items = new ObservableCollection<StockCountSummaryItemViewModel>();
        /// <summary>
        /// Rows actually shown. ApplyFilters replaces it, and every reload sets it to the same
        /// instance as Items.
        /// </summary>
        ObservableCollection<StockCountSummaryItemViewModel> _filteredItems = new ObservableCollection<StockCountSummaryItemViewModel>();
        ObservableCollection<BaseFilter> _filters = new ObservableCollection<BaseFilter>();

        bool _isApproveButtonAvailable;
        int _itemsWithZeroQuantityCount;
        string _itemsZeroCountMessage;
        decimal _totalNumberOfItems;
        decimal _totalNumberOfDamagedItems;
        decimal _totalPriceVariance;
        bool _isBusy;
        bool _isItemsZeroCountMessageVisible;
        string _currencySymbol;
        string _createdByName;
        string _createdByEmail;
        string _createdByText;
        string _createdAtString;
        string _updatedAtString;
        
        WpUser _supervisor;
        WpStockCountEvent _stockCountEvent;
        WpBranch _branch;
        /// <summary>
        /// History-mode data. Assigning a new list through these properties triggers the
        /// row-building subscriptions wired in ViewAppeared.
        /// </summary>
        IList<WpStockCountEventItem> _stockCountEventItems = new List<WpStockCountEventItem>();
        IList<WpProduct> _products = new List<WpProduct>();
        string _stockCountEventStatus;
        bool _isFromHistory;
        bool _hasStockCountEvent;

        public StockCountSummaryViewModel(
            IUserRepository userRepository,
            ICartService cart,
            IProductIntegrityService productIntegrity,
            IStockCountService stockCount,
            IFetchService fetch,
            IProductRepository productRepository
        )
        {
            _userRepository = userRepository;
            _cart = cart;
            _productIntegrity = productIntegrity;
            _stockCount = stockCount;
            _fetch = fetch;
            _productRepository = productRepository;
        }

        string CartName
        {
            get => _cartName;
            set
            {
                if (string.Equals(_cartName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cartName = value;
                RaisePropertyChanged(() => CartName);
            }
        }

        public override string Title => AppResource.StockCountSummary;

        public ObservableCollection<StockCountSummaryItemViewModel> Items
        {
            get => _items;
            set
            {
                // ObservableCollection does not override Equals, so only assigning a different
                // instance raises notifications. Changing the contents of the current collection
                // does not rerun the totals subscription in ViewAppeared.
                if (Equals(Items, value))
                {
                    return;
                }

                _items = value;
                // The command getters build a new Command on each read, so raising
                // ApplyFiltersCommand makes bindings fetch a fresh instance.
                RaisePropertyChanged(() => ApplyFiltersCommand);
                RaisePropertyChanged(() => Items);
            }
        }

        public bool IsApproveButtonAvailable
        {
            get => _isApproveButtonAvailable;
            set
            {
                if (_isApproveButtonAvailable == value)
                {
                    return;
                }

                _isApproveButtonAvailable = value;
                RaisePropertyChanged(() => IsApproveButtonAvailable);
            }
        }

        public int ItemsWithZeroQuantityCount
        {
            get => _itemsWithZeroQuantityCount;
            set
            {
                if (_itemsWithZeroQuantityCount == value)
                {
                    return;
                }

                _itemsWithZeroQuantityCount = value;
                RaisePropertyChanged(() => ItemsWithZeroQuantityCount);
            }
        }

        public string ItemsZeroCountMessage
        {
            get => _itemsZeroCountMessage;
            set
            {
                if (string.Equals(_itemsZeroCountMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _itemsZeroCountMessage = value;
                RaisePropertyChanged(() => ItemsZeroCountMessage);
            }
        }

        /// <summary>
        /// Sum of StockCountQuantity over Items, recomputed by the Items subscription in
        /// ViewAppeared.
        /// </summary>
        public decimal TotalNumberOfItems
        {
            get => _totalNumberOfItems;
            set
            {
                if (decimal.Equals(_totalNumberOfItems, value))
                {
                    return;
                }

                _totalNumberOfItems = value;
                RaisePropertyChanged(() => TotalNumberOfItems);
            }
        }

        public decimal TotalNumberOfDamagedItems
        {
            get => _totalNumberOfDamagedItems;
            set
            {
                if (decimal.Equals(_totalNumberOfDamagedItems, value))
                {
                    return;
                }

                _totalNumberOfDamagedItems = value;
                RaisePropertyChanged(() => TotalNumberOfDamagedItems);
            }
        }

        public decimal TotalPriceVariance
        {
            get => _totalPriceVariance;
            set
            {
                if (decimal.Equals(_totalPriceVariance, value))
                {
                    return;
                }

                _totalPriceVariance = value;
                RaisePropertyChanged(() => TotalPriceVariance);
            }
        }
        
        public ObservableCollection<StockCountSummaryItemViewModel> FilteredItems
        {
            get => _filteredItems;
            set
            {
                if (Equals(FilteredItems, value))
                {
                    return;
                }

                _filteredItems = value;
                // HasFilteredItems has no backing field, so it is raised here by hand so that
                // bindings re-read it.
                RaisePropertyChanged(() => HasFilteredItems);
                RaisePropertyChanged(() => ApplyFiltersCommand);
                RaisePropertyChanged(() => FilteredItems);
            }
        }

        /// <summary>
        /// Negates IsNullOrEmpty on FilteredItems. Because it is computed, any code that changes
        /// FilteredItems must raise it.
        /// </summary>
        public bool HasFilteredItems => !FilteredItems.IsNullOrEmpty();

        public ObservableCollection<BaseFilter> Filters
        {
            get => _filters;
            set
            {
                if (Equals(Filters, value))
                {
                    return;
                }

                _filters = value;
                RaisePropertyChanged(() => ApplyFiltersCommand);
                RaisePropertyChanged(() => Filters);
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                // ApproveCommand's can-execute check reads IsBusy. Since each read of
                // ApproveCommand creates a new Command, raising it lets bindings pick up an
                // instance whose enabled state matches the new value.
                RaisePropertyChanged(() => ApproveCommand);
                RaisePropertyChanged(() => IsBusy);
            }
        }

        public bool IsItemsZeroCountMessageVisible
        {
            get => _isItemsZeroCountMessageVisible;
            set
            {
                if (_isItemsZeroCountMessageVisible == value)
                {
                    return;
                }

                _isItemsZeroCountMessageVisible = value;
                RaisePropertyChanged(() => IsItemsZeroCountMessageVisible);
            }
        }

        public string CurrencySymbol
        {
            get => _currencySymbol;
            set
            {
                if (string.Equals(_currencySymbol, value, StringComparison.Ordinal))
                {
                    return;
                }

                _currencySymbol = value;
                RaisePropertyChanged(() => CurrencySymbol);
            }
        }

        public string CreatedByName
        {
            get => _createdByName;
            set
            {
                if (string.Equals(_createdByName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _createdByName = value;
                RaisePropertyChanged(() => CreatedByName);
            }
        }

        public string CreatedByEmail
        {
            get => _createdByEmail;
            set
            {
                if (string.Equals(_createdByEmail, value, StringComparison.Ordinal))
                {
                    return;
                }

                _createdByEmail = value;
                RaisePropertyChanged(() => CreatedByEmail);
            }
        }

        public string CreatedByText
        {
            get => _createdByText;
            set
            {
                if (string.Equals(_createdByText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _createdByText = value;
                RaisePropertyChanged(() => CreatedByText);
            }
        }

        public string CreatedAtString
        {
            get => _createdAtString;
            set
            {
                if (string.Equals(_createdAtString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _createdAtString = value;
                RaisePropertyChanged(() => CreatedAtString);
            }
        }
        
        public string UpdatedAtString
        {
            get => _updatedAtString;
            set
            {
                if (string.Equals(_updatedAtString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _updatedAtString = value;
                RaisePropertyChanged(() => UpdatedAtString);
            }
        }

        /// <summary>
        /// A new Command is built on every read, and it is disabled while IsBusy is true.
        /// </summary>
        public ICommand ApproveCommand => new Command(
            async () => await ApproveAsync(),
            () => !IsBusy);

        /// <summary>
        /// Hides the zero-count warning banner.
        /// </summary>
        public ICommand CloseErrorMessageCommand => new Command(CloseErrorMessage);

        public ICommand ApplyFiltersCommand => new Command(ApplyFilters);

        public ICommand DismissPopupCommand => new Command(DismissPopup);

        /// <summary>
        /// For a new count this is set from the navigation parameter; in history mode
        /// UpdateItemsFromHistory loads it. A non-null value fills the created-by fields through
        /// the subscription in ViewAppeared.
        /// </summary>
        public WpUser Supervisor
        {
            get => _supervisor;
            set
            {
                if (Equals(_supervisor, value))
                {
                    return;
                }

                _supervisor = value;
                RaisePropertyChanged(() => Supervisor);
            }
        }

        public WpStockCountEvent StockCountEvent
        {
            get => _stockCountEvent;
            set
            {
                if (Equals(_stockCountEvent, value))
                {
                    return;
                }

                _stockCountEvent = value;
                RaisePropertyChanged(() => StockCountEvent);
            }
        }

        public WpBranch Branch
        {
            get => _branch;
            set
            {
                if (Equals(_branch, value))
                {
                    return;
                }

                _branch = value;
                RaisePropertyChanged(() => Branch);
            }
        }

        public IList<WpStockCountEventItem> StockCountEventItems
        {
            get => _stockCountEventItems;
            set
            {
                if (Equals(StockCountEventItems, value))
                {
                    return;
                }

                _stockCountEventItems = value;
                RaisePropertyChanged(() => StockCountEventItems);
            }
        }

        public IList<WpProduct> Products
        {
            get => _products;
            set
            {
                if (Equals(Products, value))
                {
                    return;
                }

                _products = value;
                RaisePropertyChanged(() => Products);
            }
        }

        public string StockCountEventStatus
        {
            get => _stockCountEventStatus;
            set
            {
                if (string.Equals(_stockCountEventStatus, value, StringComparison.Ordinal))
                {
                    return;
                }

                _stockCountEventStatus = value;
                RaisePropertyChanged(() => StockCountEventStatus);
            }
        }

        /// <summary>
        /// Chooses between read-only history mode and editable cart mode. Only Initialize sets it.
        /// </summary>
        bool IsFromHistory
        {
            get => _isFromHistory;
            set
            {
                if (_isFromHistory == value)
                {
                    return;
                }

                _isFromHistory = value;
                RaisePropertyChanged(() => IsFromHistory);
            }
        }

        /// <summary>
        /// True when the parameter carried an existing event. A new count has none until
        /// ApproveAsync starts one.
        /// </summary>
        public bool HasStockCountEvent
        {
            get => _hasStockCountEvent;
            set
            {
                if (_hasStockCountEvent == value)
                {
                    return;
                }

                _hasStockCountEvent = value;
                RaisePropertyChanged(() => HasStockCountEvent);
            }
        }

        /// <summary>
        /// Copies the navigation parameter into state. With no parameter nothing is set and the
        /// screen stays empty. Branch must be non-null because its Id builds the cart name. In
        /// history mode StockCountEvent must also be non-null, because its status is read.
        /// </summary>
        public override Task Initialize()
        {
            if (InitialParameter == null)
            {
                return Task.CompletedTask;
            }

            StockCountEvent = InitialParameter.StockCountEvent;
            Branch = InitialParameter.Branch;
            IsFromHistory = InitialParameter.IsFromHistory;
            HasStockCountEvent = StockCountEvent != null;
            CurrencySymbol = Settings.CurrencySymbol;
            // One cart per branch: for example, branch id 42 gives the key "StockCount.42".
            // UpdateItemsFromCart and ApproveAsync read and reset this same cart.
            CartName = $"StockCount.{Branch.Id}";
            // UpdatedAtString is always today's date, formatted day/month/year. CreatedAtString
            // comes from the event's start and stays unset for a new count.
            UpdatedAtString = DateTime.Today.ToString("dd/MM/yyyy");

            if (HasStockCountEvent)
            {
                CreatedAtString = StockCountEvent.StartedAt.ToString("dd/MM/yyyy");
            }

            // History is read-only, so approval is hidden and the status comes from the stored
            // event. An open count shows the in-process status and takes its supervisor straight
            // from the parameter, while history mode loads the supervisor in ViewAppeared.
            if (IsFromHistory)
            {
                IsApproveButtonAvailable = false;
                StockCountEventStatus = StockCountEvent.GetStatusString();
            }
            else
            {
                IsApproveButtonAvailable = true;
                StockCountEventStatus = AppResource.InProcess;

                Supervisor = InitialParameter.Supervisor;
            }

            // Built once here. ApplyFilters later reads the user's choices from these same filter
            // objects.
            Filters = PopulateFilters();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Loads rows and wires the reactive subscriptions that keep the supervisor details and the
        /// totals in step with the loaded data.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();

            if (IsFromHistory)
            {
                // History mode runs as a chain. UpdateItemsFromHistory sets StockCountEventItems,
                // the first subscription then loads the products those items refer to, and the
                // second builds rows once Products is set. Null or empty lists are filtered out,
                // so no step runs on missing data.
                UpdateItemsFromHistory();
                this.WhenAnyValue(x => x.StockCountEventItems)
                    .Where(x => x != null && x.Any())
                    .Subscribe(stockCountEventItems =>
                    {
                        // Products are looked up by parent id. ToItemViewModel later picks the
                        // variation by the item's own ProductId.
                        var productIds = stockCountEventItems.Select(x => x.ParentProductId).ToList();

                        // As in UpdateItemsFromHistory, a remote fetch that also caches and a
                        // local read both assign Products. Whichever finishes sets the value, and
                        // each new assignment rebuilds the rows below.
                        RunInBackground(async () =>
                        {
                            var fetchedProducts = await _productRepository.FetchAndCacheProductsAsync(CurrentSupplier, productIds);
                            Products = fetchedProducts;
                        });

                        RunInBackground(() =>
                        {
                            Products = _productRepository.GetProducts(CurrentSupplier, productIds);
                        });
                    });

                this.WhenAnyValue(x => x.Products)
                    .Where(x => x != null && x.Any())
                    .Subscribe(products =>
                    {
                        // Items whose parent product is not found are left out, so there can be
                        // fewer rows than StockCountEventItems. Items and FilteredItems receive
                        // the same instance, so the view starts unfiltered.
                        var items = new ObservableCollection<StockCountSummaryItemViewModel>();

                        foreach (var item in StockCountEventItems)
                        {
                            var matchingProduct = products.FirstOrDefault(x => x.Id == item.ParentProductId);

                            if (matchingProduct != null)
                            {
                                var metaData = ToItemViewModel(item, matchingProduct);
                                items.Add(metaData);
                            }
                        }

                        Items = items;
                        FilteredItems = items;
                    });
            }
            else
            {
                // An open count reads only the local cart for this branch.
                RunInBackground(() =>
                {
                    UpdateItemsFromCart();
                });
            }
            
            // Fills the created-by fields each time a non-null supervisor is assigned, whether it
            // comes from the parameter, the cache or the fetch.
            this.WhenAnyValue(x => x.Supervisor)
                .WhereNotNull()
                .Subscribe(supervisor =>
                {
                    CreatedByName = Supervisor.GetFullName();
                    CreatedByEmail = Supervisor.Email;
                });

            // Runs whenever a new Items collection is assigned. For example, quantities 5, 0 and 3
            // give one zero-count item, a visible warning and a total of 8. TotalPriceVariance
            // sums each row's AbsolutePriceVariance.
            this.WhenAnyValue(x => x.Items)
                .WhereNotNull()
                .Subscribe(items =>
                {
                    ItemsWithZeroQuantityCount = items.Count(item => item.StockCountQuantity == 0);
                    IsItemsZeroCountMessageVisible = ItemsWithZeroQuantityCount > 0;
                    ItemsZeroCountMessage = string.Format(AppResource.ItemsZeroCountMessage, ItemsWithZeroQuantityCount);
                    TotalNumberOfItems = items.Sum(item => item.StockCountQuantity);
                    TotalNumberOfDamagedItems = items.Sum(item => item.StockCountDamagedQuantity);
                    TotalPriceVariance = items.Sum(item => item.AbsolutePriceVariance);
                });
        }

        /// <summary>
        /// Builds a row from a cart line. The base price comes from the product integrity service
        /// for the counted product id. A current price of 0 is treated as unset and falls back to
        /// that base price: a base of 12.50 with a current price of 0 shows 12.50 for both. Null
        /// damaged photos stay null.
        /// </summary>
        StockCountSummaryItemViewModel ToItemViewModel(StockCountCartItem item)
        {
            var basePrice = _productIntegrity.GetBasePrice(item.Product, item.StockCountProductId);

            return new StockCountSummaryItemViewModel
            {
                CartItemId = item.Id,
                CurrencySymbol = Settings.CurrencySymbol,
                ImageUrl = item.ImageUrl,
                ProductDisplayName = item.ProductDisplayName,
                ProductSku = item.ProductSku,
                StockCountQuantity = item.StockCountQuantity,
                StockCountDamagedQuantity = item.StockCountDamagedQuantity,
                StockCountSelectedAttributeOption = item.StockCountSelectedAttributeOption,
                OnHandQuantity = GetProductOnHandQuantity(item),
                ProductPrice = basePrice,
                ProductCurrentPrice = item.StockCountItemCurrentPrice == 0 ? basePrice : item.StockCountItemCurrentPrice,
                DamagedItemPhotos = item.DamagedItemPhotos?.Select(i => MediaAttachmentItemViewModel.ToMediaAttachmentItemViewModel(i)).ToObservableCollection(),
                BatchNumber = item.BatchNumber,
                Barcode = item.Barcode,
                VariationShelf = item.VariationShelf,
                BatchesBadgeText = item.BatchNumber
            };
        }

        /// <summary>
        /// Builds a row from a stored event item and its parent product. The variation chosen by
        /// the item's ProductId supplies the SKU, the barcode, the on-hand stock at this branch and
        /// the first attribute option. Prices come from the stored system and selling prices, not
        /// from the current product data.
        /// </summary>
        StockCountSummaryItemViewModel ToItemViewModel(WpStockCountEventItem stockCountEventItem, WpProduct matchingProduct)
        {
            var productId = stockCountEventItem.ProductId;
            var variation = _productIntegrity.GetSelectedVariation(matchingProduct, productId);
            var productOnHandQuantity = _productIntegrity.GetStockQuantityBasedOnBranchId(variation, Branch.Id);
            var attribute = variation.Attributes.FirstOrDefault()?.Option;

            return new StockCountSummaryItemViewModel
            {
                ImageUrl = matchingProduct.GetSmallThumbnailImageUrl(),
                ProductDisplayName = matchingProduct.ProductDisplayName,
                ProductSku = variation.Sku,
                Barcode = variation.Barcode,
                CurrencySymbol = CurrencySymbol,
                BatchNumber = stockCountEventItem.Batch,
                BatchesBadgeText = stockCountEventItem.Batch,
                VariationShelf = stockCountEventItem.Shelf,
                StockCountQuantity = stockCountEventItem.Quantity,
                StockCountDamagedQuantity = stockCountEventItem.DamagedQuantity,
                StockCountSelectedAttributeOption = attribute,
                OnHandQuantity = productOnHandQuantity,
                ProductPrice = stockCountEventItem.SystemPrice,
                ProductCurrentPrice = stockCountEventItem.SellingPrice,
                DamagedItemPhotos = stockCountEventItem.DamagedItemImages?.Select(i => MediaAttachmentItemViewModel.ToMediaAttachmentItemViewModel(i)).ToObservableCollection()
            };
        }

        /// <summary>
        /// Copies the ids into locals before starting three independent background tasks: remote
        /// fetches (which also cache) for the supervisor and for the event items, and one read of
        /// the local cache for both. The completion order is not fixed, so the same properties can
        /// be set more than once, and each new value fires the ViewAppeared subscriptions again.
        /// </summary>
        void UpdateItemsFromHistory()
        {
            var supervisorId = StockCountEvent.SupervisorId;
            var stockCountEventId = StockCountEvent.Id;

            RunInBackground(async () =>
            {
                var supervisor = await _userRepository.FetchAndCacheUserAsync(CurrentSupplier, supervisorId);
                Supervisor = supervisor;
            });

            RunInBackground(async () =>
            {
                var stockCountEventItems = await _stockCount.FetchAndCacheStockCountEventItemsAsync(CurrentSupplier, stockCountEventId);
                StockCountEventItems = stockCountEventItems;
            });

            RunInBackground(() =>
            {
                Supervisor = _userRepository.GetUser(CurrentSupplier, supervisorId);
                StockCountEventItems = _stockCount.GetStockCountEventItems(CurrentSupplier, stockCountEventId);
            });
        }
        
        /// <summary>
        /// Rebuilds rows from the branch cart and resets FilteredItems to the full list, so applied
        /// filters no longer show until ApplyFilters runs again.
        /// </summary>
        void UpdateItemsFromCart()
        {
            var cartItems = _cart.GetCartItems(CartName);
            var items = GetStockCountSummaryItems(cartItems);
            Items = items;
            FilteredItems = items;
        }

        async Task ApproveAsync()
        {
            // Declining the confirmation leaves the cart and the event untouched.
            if (!await Dialog.ConfirmAsync(AppResource.ConfirmApproveStockCountMessage))
            {
                return;
            }

            RunInBackground(async () =>
            {
                // The cart lines are converted before the upload because UploadImagesToCloudAsync
                // rewrites the image ids and urls on these objects, and these rewritten objects
                // are what get submitted.
                var stockCountEventItems = _cart.GetCartItemsAsStockCountEventItems(CartName);
                UploadImagesToCloudAsync(stockCountEventItems);
                
                // A count that already has an event keeps it. Otherwise any ongoing event for this
                // branch is cancelled and a new one is started under the current user, so the
                // submission always has an event to attach to.
                var stockCountEvent = StockCountEvent ??
                    await _stockCount.CancelAnyOngoingStockCountEventAndStartNewEventAsync(CurrentSupplier, Branch.Id, Session.CurrentUser.Id);
                // The order is submit, end, update local inventory, then reset the cart. If an
                // awaited call throws, the steps after it do not run and the counted lines stay in
                // the cart.
                await _stockCount.SubmitStockCountEventItemsAsync(CurrentSupplier, stockCountEventItems, stockCountEvent);
                await _stockCount.EndStockCountEventAsync(CurrentSupplier, stockCountEvent);
                _productRepository.UpdateProductInventoryInLocalDatabase(CurrentSupplier, Branch.Id, stockCountEventItems);
                
                _cart.ResetCart(CartName);
                ShowToast(AppResource.StockCountApproved);

                // Sends the event id under "ShouldCloseStockCountViews" to any MessagingCenter
                // subscribers, then closes this screen.
                MessagingCenter.Send<object, int?>(this, "ShouldCloseStockCountViews", stockCountEvent.Id);
                await Navigation.Close(this);
            });
        }

        /// <summary>
        /// Treats each damaged image's Url as a local file path, uploads its bytes as
        /// "ProofOfDamage" media, and replaces Id and Url with the values the server returns.
        /// Uploads run one after another, each finished before the next starts. Every item needs a
        /// non-null DamagedItemImages list.
        /// </summary>
        void UploadImagesToCloudAsync(IList<WpStockCountEventItem> stockCountEventItems)
        {
            foreach (var item in stockCountEventItems)
            {
                foreach (var image in item.DamagedItemImages)
                {
                    var imageStream = new MemoryStream(System.IO.File.ReadAllBytes(image.Url));
                    var response = _fetch.UploadMedia(CurrentSupplier, "ProofOfDamage", imageStream).Result;
                    image.Id = response.Id;
                    image.Url = response.SourceUrl;
                }
            }
        }
        
        /// <summary>
        /// Every cart line must be a StockCountCartItem, since Cast throws on any other type. Rows
        /// are ordered by LineItemId, so the summary follows the order of the cart lines.
        /// </summary>
        ObservableCollection<StockCountSummaryItemViewModel> GetStockCountSummaryItems(
            IEnumerable<CartLineItem> cartItems)
        {
            var items = new ObservableCollection<StockCountSummaryItemViewModel>();

            foreach (var item in cartItems.Cast<StockCountCartItem>().OrderBy(c => c.LineItemId))
            {
                var metaData = ToItemViewModel(item);
                items.Add(metaData);
            }

            return items;
        }

        /// <summary>
        /// Refreshes by re-reading the branch cart synchronously and returns an already completed
        /// task.
        /// </summary>
        public override Task ReloadAsync()
        {
            UpdateItemsFromCart();
            return Task.CompletedTask;
        }

        /// <summary>
        /// On-hand stock of the counted variation at this screen's branch. Branch must already have
        /// been set by Initialize.
        /// </summary>
        decimal GetProductOnHandQuantity(StockCountCartItem stockCountCartItem)
        {
            var productVariant = _productIntegrity.GetSelectedVariation(stockCountCartItem.Product, stockCountCartItem.StockCountProductId);
            var productOnHandQuantity = _productIntegrity.GetStockQuantityBasedOnBranchId(productVariant, Branch.Id);
            return productOnHandQuantity;
        }

        /// <summary>
        /// Builds five filters: two toggles, the sort-by list and two variance ranges. ApplyFilters
        /// recognises each filter by Name, so every name must stay unique and equal to the resource
        /// string it is compared against.
        /// </summary>
        ObservableCollection<BaseFilter> PopulateFilters()
        {
            const int mergeBatchesFilterSortIndex = 1;
            const int showZeroProductsFilterSortIndex = 2;
            const int sortByFilterSortIndex = 3;
            const int priceVarianceFilterSortIndex = 4;
            const int quantityVarianceFilterSortIndex = 5;
            
            var filters = new ObservableCollection<BaseFilter>();

            // Only the Default option passes true as the third argument. The option codes are the
            // constants at the top of the class.
            var selectionFilterOptions = new List<FilterOptionItemViewModel>
            {
                new FilterOptionItemViewModel(AppResource.Default, DefaultSortCode, true),
                new FilterOptionItemViewModel(AppResource.DamagedQuantity, DamagedQuantitySortCode),
                new FilterOptionItemViewModel(AppResource.PriceVariance, PriceSortCode),
                new FilterOptionItemViewModel(AppResource.QuantityVariance, QuantityVarianceSortCode)
            };

            filters.Add(
                new ToggleFilter
                {
                    Name = AppResource.MergeAllBatches,
                    IsAvailable = true,
                    SequenceNumber = mergeBatchesFilterSortIndex
                });

            filters.Add(
               new ToggleFilter
               {
                   Name = AppResource.ShowProductWith0CountQuantity,
                   IsAvailable = true,
                   SequenceNumber = showZeroProductsFilterSortIndex
               });

            filters.Add(
                new ListSelectionFilter
                {
                    Name = AppResource.SortBy,
                    IsAvailable = true,
                    SelectionOptions = selectionFilterOptions,
                    SequenceNumber = sortByFilterSortIndex
                });

            filters.Add(
                new ValuesRangeFilter
                {
                    Name = AppResource.PriceVariance,
                    IsAvailable = true,
                    SequenceNumber = priceVarianceFilterSortIndex
                });

            filters.Add(
                new ValuesRangeFilter
                {
                    Name = AppResource.QuantityVariance,
                    IsAvailable = true,
                    SequenceNumber = quantityVarianceFilterSortIndex
                });

            filters.OrderBy(filter => filter.SequenceNumber);

            // Returns a new collection with the filters in the order they were added, which
            // matches their sequence numbers 1 to 5. ApplyFilters applies them in this order.
            return new ObservableCollection<BaseFilter>(filters);
        }

        /// <summary>
        /// Hides the zero-count warning. It shows again only when a new Items collection containing
        /// zero-count rows is assigned.
        /// </summary>
        void CloseErrorMessage()
        {
            IsItemsZeroCountMessageVisible = false;
        }

        /// <summary>
        /// Starts from the full Items list and passes it through every filter in Filters order,
        /// each step replacing filteredItems. Inside the ForEach lambda, return only ends the
        /// current filter, and processing moves on to the next one.
        /// </summary>
        void ApplyFilters()
        {
            var filteredItems = Items;

            Filters.ForEach(filter =>
            {
                // Merging groups rows by display name into one row per name, so the filters after
                // it and the sort see merged totals.
                if (filter.Name == AppResource.MergeAllBatches)
                {
                    var shouldMergeAllBatches = ((ToggleFilter)filter).IsChecked;
                    filteredItems = shouldMergeAllBatches ?
                        filteredItems
                            .GroupBy(x => x.ProductDisplayName)
                            .Select(group => ToStockCountSummaryItemViewModel(group)).ToObservableCollection() :
                        filteredItems;

                    return;
                }

                // When checked, this keeps only rows counted as 0; it does not add them to the
                // other rows.
                if (filter.Name == AppResource.ShowProductWith0CountQuantity)
                {
                    var shouldShowProductsWithZeroCountQuantity = ((ToggleFilter)filter).IsChecked;
                    filteredItems = shouldShowProductsWithZeroCountQuantity ?
                        filteredItems.Where(item => item.StockCountQuantity == 0).ToObservableCollection() :
                        filteredItems;
                    
                    return;
                }

                // A bound that is null or 0 counts as no bound. For example, a minimum of 2 with a
                // maximum of 0 keeps rows whose PriceVariance is at least 2, with no upper limit.
                if (filter.Name == AppResource.PriceVariance)
                {
                    var minPrice = ((ValuesRangeFilter)filter).MinValue;
                    var maxPrice = ((ValuesRangeFilter)filter).MaxValue;

                    if (minPrice.HasValue && minPrice.Value != 0)
                    {
                        filteredItems = filteredItems.Where(
                            item => item.PriceVariance >= minPrice
                        ).ToObservableCollection();
                    }

                    if (maxPrice.HasValue && maxPrice != 0)
                    {
                        filteredItems = filteredItems.Where(
                            item => item.PriceVariance <= maxPrice
                        ).ToObservableCollection();
                    }
                }
                else if (filter.Name == AppResource.QuantityVariance)
                {
                    // Same rule for quantity variance: a missing or 0 bound is skipped.
                    var minQuantity = ((ValuesRangeFilter)filter).MinValue;
                    var maxQuantity = ((ValuesRangeFilter)filter).MaxValue;

                    if (minQuantity.HasValue && minQuantity != 0)
                    {
                        filteredItems = filteredItems.Where(
                            item => item.QuantityVariance >= minQuantity
                        ).ToObservableCollection();
                    }

                    if (maxQuantity.HasValue && maxQuantity != 0)
                    {
                        filteredItems = filteredItems.Where(
                            item => item.QuantityVariance <= maxQuantity
                        ).ToObservableCollection();
                    }
                }
            });

            // FilteredItems is assigned first because SortFilteredItemsBySelectedMethod reads it.
            // The sorted copy then replaces it.
            FilteredItems = filteredItems;
            FilteredItems = SortFilteredItemsBySelectedMethod().ToObservableCollection();
            // Applying also closes the filter popup.
            IsPopupVisible = false;
            RaisePropertyChanged(() => HasFilteredItems);
        }

        /// <summary>
        /// Collapses one name group into a single row. Quantities and damaged quantities are
        /// summed, and every other field, including the photos, comes from the first row. For
        /// example, three batches counted 4, 2 and 1 give a quantity of 7 and a badge of Multiple
        /// +3.
        /// </summary>
        StockCountSummaryItemViewModel ToStockCountSummaryItemViewModel(IGrouping<string, StockCountSummaryItemViewModel> group)
        {
            var transformedStockCountSummaryItemViewModel = new StockCountSummaryItemViewModel()
            {
                ProductDisplayName = group.First().ProductDisplayName,
                BatchNumber = group.First().BatchNumber,
                Barcode = group.First().Barcode,
                VariationShelf = group.First().VariationShelf,
                BatchesBadgeText = $"{AppResource.Multiple} +{group.Count()}",
                CartItemId = group.First().CartItemId,
                CurrencySymbol = group.First().CurrencySymbol,
                DamagedItemPhotos = group.First().DamagedItemPhotos,
                ImageUrl = group.First().ImageUrl,
                OnHandQuantity = group.First().OnHandQuantity,
                ProductCurrentPrice = group.First().ProductCurrentPrice,
                ProductPrice = group.First().ProductPrice,
                ProductSku = group.First().ProductSku,
                StockCountDamagedQuantity = group.Sum(x => x.StockCountDamagedQuantity),
                StockCountQuantity = group.Sum(x => x.StockCountQuantity),
                StockCountSelectedAttributeOption = group.First().StockCountSelectedAttributeOption
            };

            return transformedStockCountSummaryItemViewModel;
        }

        /// <summary>
        /// Reads the code of the option selected in the sort-by filter. If that filter is absent
        /// the code is null and the list comes back as it is. Every sort is ascending, and the
        /// price sort uses the absolute variance, so -5 ranks after 3.
        /// </summary>
        IEnumerable<StockCountSummaryItemViewModel> SortFilteredItemsBySelectedMethod()
        {
            var selectedMethodCode = ((ListSelectionFilter)Filters.FirstOrDefault(filter => filter.Name == AppResource.SortBy))?.SelectedItem.Code;

            switch (selectedMethodCode)
            {
                case DamagedQuantitySortCode:
                    return FilteredItems.OrderBy(item => item.StockCountDamagedQuantity);
                case PriceSortCode:
                    return FilteredItems.OrderBy(item => Math.Abs(item.PriceVariance));
                case QuantityVarianceSortCode:
                    return FilteredItems.OrderBy(item => item.QuantityVariance);
                default:
                    return FilteredItems;
            }
        }
        
        /// <summary>
        /// Closes the filter popup without applying anything, so FilteredItems stays as it was.
        /// </summary>
        void DismissPopup()
        {
            IsPopupVisible = false;
        }
    }
}
