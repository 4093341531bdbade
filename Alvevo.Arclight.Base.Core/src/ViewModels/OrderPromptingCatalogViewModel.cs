/*
 * Builds the catalog screen for order prompting, where each product row carries its order-prompt
 * history and a stock count, and the list can be narrowed by an uncounted-items toggle and a
 * stock-status choice. Initialize builds the filters before handing over to the base class. The
 * overridden hooks fetch prompt history, convert catalog items into sorted row view models and
 * rerun ApplyFilters, which rebuilds FilteredItems from Items. Adding a product to the cart resets
 * its row and refilters the list. The filter panel shares IsPopupVisible with the base class, so
 * going back or any change to the popup closes it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Comparers;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Navigation;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class OrderPromptingCatalogViewModel : BaseCatalogViewModel
    {
        /// <summary>
        /// These codes identify the stock-status options; ApplyFilters matches the selected
        /// option's Code against them, and ShowAllCode has no case there, so choosing it leaves the
        /// list as it is.
        /// </summary>
        private const string ShowAllCode = "ShowAllOption";
        private const string InStockCode = "InStockOption";
        private const string OutOfStockCode = "OutOfStockOption";
        
        public OrderPromptingCatalogViewModel(IPersonalizedCatalogRepository personalizedCatalogRepository, IProductRepository productRepository, IProductIntegrityService productIntegrity, ICartService cart, IBarcodeScannerService barcodeScanner, IExternalBarcodeScannerSubscriber externalBarcodeScannerSubscriber, ILineItemPriceExecutor lineItemPriceExecutor, IBranchRepository branchRepository, ICartIntegrityService cartIntegrity, IStockCountRepository stockCountRepository, ITaxService tax, IFeeService shipping, ILoyaltyPointRepository loyaltyPoint, IRewardService rewardService, IPersonalizedCatalogService personalizedCatalogService, ITradeAgreementService tradeAgreement, ILuceneSearchService lucene, ICameraService camera, IProductManagerService productManager, ITradeAgreementV2Service tradeAgreementV2) : base(personalizedCatalogRepository, productRepository, productIntegrity, cart, barcodeScanner, externalBarcodeScannerSubscriber, lineItemPriceExecutor, branchRepository, cartIntegrity, stockCountRepository, tax, shipping, loyaltyPoint, rewardService, personalizedCatalogService, tradeAgreement, lucene, camera, productManager, tradeAgreementV2)
        {
        }

        /// <summary>
        /// CreateFilters reads CanFilterUncountedItems, so whether the toggle is offered depends on
        /// Items and the page level at this moment, before base.Initialize runs.
        /// </summary>
        public override Task Initialize()
        {
            IsSearchVisible = true;
            Filters = CreateFilters();
            
            return base.Initialize();
        }

        /// <summary>
        /// DisplayedItems simply returns this list, so both notifications are raised. The Equals
        /// check is by reference, so assigning the same list instance raises nothing.
        /// </summary>
        public IList<ICatalogItemViewModel> FilteredItems
        {
            get => _filteredItems;
            set
            {
                if (
                    Equals(FilteredItems, value)
                )
                    return;

                _filteredItems = value;
                RaisePropertyChanged(nameof(DisplayedItems));
                RaisePropertyChanged(nameof(FilteredItems));
            }
        }      
        
        /// <summary>
        /// Holds the history rows of the product last tapped in SelectItem, for the view to show.
        /// </summary>
        public IList<OrderPromptHistoryCatalogItem> SelectedOrderPromptHistoryViewModelToView
        {
            get => _selectedOrderPromptHistoryViewModelToView;
            set
            {
                if (
                    Equals(SelectedOrderPromptHistoryViewModelToView, value)
                )
                    return;

                _selectedOrderPromptHistoryViewModelToView = value;
                RaisePropertyChanged(nameof(SelectedOrderPromptHistoryViewModelToView));
            }
        }
        

        /// <summary>
        /// A new command instance is created on every read of the property.
        /// </summary>
        public ICommand ShowPriceHistoryCommand => new Command<ICatalogItemViewModel>(async (ICatalogItemViewModel item) => { await ShowPriceHistoryAsync(item); });

        public ObservableCollection<BaseFilter> Filters
        {
            get => _filters;
            set
            {
                if (
                    Equals(Filters, value)
                )
                    return;

                _filters = value;
                RaisePropertyChanged(nameof(ApplyFiltersCommand));
                RaisePropertyChanged(nameof(Filters));
            }
        }
        
        /// <summary>
        /// The toggle is offered only below the top catalog level and only when no row is a
        /// category. All returns true on an empty Items, so an empty sub-page still qualifies.
        /// </summary>
        public bool CanFilterUncountedItems => !IsTopMostLevelCatalogPage && Items.All(i => !i.IsCategory);
        
        /// <summary>
        /// ApplyFilters tells filters apart by these names, so the names given in CreateFilters and
        /// the names checked there must stay identical.
        /// </summary>
        private readonly string _toggleUncountedItemFilterName = "Show uncounted items";
        private readonly string _stockStatusFilterName = "Stock Status";
        private IList<ICatalogItemViewModel> _filteredItems = new List<ICatalogItemViewModel>();
        private ObservableCollection<BaseFilter> _filters = new ObservableCollection<BaseFilter>();
        private IList<OrderPromptHistoryCatalogItem> _selectedOrderPromptHistoryViewModelToView;

        public bool IsFilterVisible
        {
            get => _isFilterVisible;
            set
            {
                if (_isFilterVisible == value)
                    return;
                
                _isFilterVisible = value;
                RaisePropertyChanged(nameof(IsFilterVisible));
            }
        }
        private bool _isFilterVisible = false;
        
        public ICommand ShowFilterCommand => new Command(() =>
        {
            ShowFilter();
        });

        public bool IsItemsFiltered
        {
            get => _isItemsFiltered;
            set
            {
                if (_isItemsFiltered == value)
                    return;
                
                _isItemsFiltered = value;
                RaisePropertyChanged(nameof(IsItemsFiltered));
            }
        }
        private bool _isItemsFiltered = false;

        public ICommand ApplyFiltersCommand => new Command(ApplyFilters);

        public ICommand DismissPopupCommand => new Command(DismissPopup);

        /// <summary>
        /// Needs both the base price-viewing right and the read_price_histories permission; the
        /// result is passed to every row view model.
        /// </summary>
        public bool CanUserViewPriceHistory => CanViewPrice && Session.CurrentUser.Can("read_price_histories");

        public IList<ICatalogItemViewModel> DisplayedItems => FilteredItems;

        /// <summary>
        /// Fixed at true, so AdditionalFetchFromCloudApiAsync always takes the stock-count-events
        /// branch.
        /// </summary>
        public bool IsCountAndOrderGeneratedFromRepository => true;

        /// <summary>
        /// The prepopulate flag comes from the navigation parameter and decides whether rows start
        /// with a stock count already filled in.
        /// </summary>
        protected ICatalogItemViewModel ToOrderPromptItemViewModel(ICatalogItem catalogItem, WpCloudSettings cloudSettings, string currencySymbol, int fromBranchId, WpUser selectedUser, IList<WpOrderPromptHistory> orderPromptHistories)
        {
            var prepopulateStockCountQuantity = InitialParameter.PrepopulateStockCountQuantity;
            var newItem = new OrderPromptingCatalogItemViewModel(this, catalogItem, cloudSettings, currencySymbol, fromBranchId, selectedUser, CanEditPrice, CanUserViewPriceHistory, orderPromptHistories, prepopulateStockCountQuantity, ProductIntegrity, LineItemPriceExecutor, Tax, Settings, Session, Cart);
            
            return newItem;
        }

        /// <summary>
        /// The cart's from-branch and the order-prompt histories are read once and shared by every
        /// row built in this call.
        /// </summary>
        protected override IList<ICatalogItemViewModel> ConvertToItemViewModelsAndSort(IEnumerable<ICatalogItem> catalogItems, WpUser selectedUser)
        {
            var fromBranchId = Cart.GetCartFromBranchId(CartName);
            var orderPromptHistories = StockCountRepository.GetOrderPromptHistory(CurrentSupplier, fromBranchId);

            var itemViewModels = catalogItems.Select(c => ToOrderPromptItemViewModel(c, Settings.CloudSettings, CurrencySymbol, fromBranchId, selectedUser, orderPromptHistories));
            
            var itemViewModelComparer = new CatalogItemViewModelComparer(Settings.CloudSettings.SettingsCatalog.CatalogSortMode);
            // Select is lazy; OrderBy followed by ToList materialises it once, so each row view
            // model is created only once and then ordered by the comparer for the configured
            // CatalogSortMode.
            var itemViewModelsSorted = itemViewModels.OrderBy(vm => vm, itemViewModelComparer).ToList();
            
            return itemViewModelsSorted;
        }

        protected override async Task AdditionalFetchFromCloudApiAsync(bool isForced = false)
        {
            // The branch the cart orders from scopes the cached prompt history to that branch and
            // the current supplier.
            var fromBranchId = Cart.GetCartFromBranchId(CartName);

            if (IsCountAndOrderGeneratedFromRepository)
            {
                await StockCountRepository.FetchAndCacheOrderPromptHistoryAsyncFromStockCountEvents(CurrentSupplier, Session.CurrentUser.Id, fromBranchId, 4, isForced: isForced);
            }
            else
            {
                await StockCountRepository.FetchAndCacheOrderPromptHistoryAsync(CurrentSupplier, fromBranchId, 4, isForced);
            }
        }

        /// <summary>
        /// Navigation and selection run in the background inside EnsureSingleNavigationAsync. A
        /// category opens a nested page of this same view model type, while a product only exposes
        /// its history rows through SelectedOrderPromptHistoryViewModelToView.
        /// </summary>
        protected override void SelectItem(ICatalogItemViewModel item)
        {
            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    if (item.IsCategory)
                    {
                        await Navigation.Navigate<OrderPromptingCatalogViewModel, CatalogParameter>(GetCatalogParameter(item));
                    }
                    else
                    {
                        var typedItem = item as OrderPromptingCatalogItemViewModel;
                        SelectedOrderPromptHistoryViewModelToView = typedItem.OrderPromptHistoryCatalogItems;
                    }
                });
            });
        }

        protected override void OnItemsUpdated()
        {
            ApplyFilters();
        }

        /// <summary>
        /// ToCartItem is called before the quantities are reset, so the cart line keeps what the
        /// user entered.
        /// </summary>
        protected override void AddToCart(ICatalogItemViewModel item)
        {
            RunInBackground(() =>
            {
                var typedItem = item as OrderPromptingCatalogItemViewModel;
                var cartItem = typedItem.ToCartItem();

                typedItem.Quantity = 0;
                // When prepopulating is on, the stock count is kept after adding so the row still
                // shows it.
                if (InitialParameter.PrepopulateStockCountQuantity == false)
                {
                    typedItem.StockCountQuantity = 0;
                }

                Cart.AddToCart(cartItem, CartName);

                // Refiltering after the add lets the uncounted toggle hide the product that is now
                // in the cart.
                UpdateDisplayCartInformation();
                
                ApplyFilters();
            });
        }

        /// <summary>
        /// When rows are rebuilt, the stock count and chosen attribute option carry over, but only
        /// when both the old and the new row are order-prompting rows.
        /// </summary>
        protected override void PopulateItemWithPreviousValue(ICatalogItemViewModel oldItem, ICatalogItemViewModel newItem)
        {
            base.PopulateItemWithPreviousValue(oldItem, newItem);
            
            // OrderPromptingCatalogItemViewModel
            var oldTypedItem = oldItem as OrderPromptingCatalogItemViewModel;
            if (oldTypedItem != null)
            {
                var newTypedItem = newItem as OrderPromptingCatalogItemViewModel;
                if (newTypedItem != null)
                {
                    newTypedItem.StockCountQuantity = oldTypedItem.StockCountQuantity;
                    newTypedItem.StockCountSelectedVisibleAttributeOption = oldTypedItem.StockCountSelectedVisibleAttributeOption;
                }
            }
        }

        private async Task ShowPriceHistoryAsync(ICatalogItemViewModel item)
        {
            // Returns without any message when the permission is missing or no customer is
            // selected, because the customer's DebtorCode is required by the price parameter.
            if (!Session.CurrentUser.Can("read_price_histories") || Session.SelectedCustomer == null)
            {
                return;
            }

            await EnsureSingleNavigationAsync(async () =>
            {
                var product = item.Product;
                await Navigation.Navigate<PriceViewModel, PriceParameter>(new PriceParameter(item.SelectedVariation, product)
                {
                    CurrencySymbol = CurrencySymbol,
                    ShouldShowPriceHistory = true,
                    DebtorCode = Session.SelectedCustomer.DebtorCode,
                    ProductName = product.ProductDisplayName,
                    SelectedVariation = item.SelectedVariation,
                    Quantity = item.Quantity
                });
            });
        }

        /// <summary>
        /// The toggle gets sequence 1 and the stock-status list gets sequence 2, with Show All
        /// preselected. Sorting by SequenceNumber fixes the order in which ApplyFilters visits
        /// them.
        /// </summary>
        private ObservableCollection<BaseFilter> CreateFilters()
        {
            var ucsFilter = new ObservableCollection<BaseFilter>();
            if (CanFilterUncountedItems)
            {
                ucsFilter.Add(new ToggleFilter()
                {
                    Name = _toggleUncountedItemFilterName,
                    IsAvailable = true,
                    SequenceNumber = 1
                });
            }

            var filterOptionItemViewModels = new List<FilterOptionItemViewModel>()
            {
                new FilterOptionItemViewModel(AppResource.ShowAll, ShowAllCode, true),
                new FilterOptionItemViewModel(AppResource.InStock, InStockCode, false),
                new FilterOptionItemViewModel(AppResource.OutOfStock, OutOfStockCode, false),
            };
            
            ucsFilter.Add(new ListSelectionFilter()
            {
                Name = _stockStatusFilterName,
                IsAvailable = true,
                SelectionOptions = filterOptionItemViewModels,
                SequenceNumber = 2
            });

            ucsFilter = ucsFilter.OrderBy(x => x.SequenceNumber).ToObservableCollection();

            // The sorted collection is copied into a fresh ObservableCollection before it is
            // returned.
            return new ObservableCollection<BaseFilter>(ucsFilter);
        }

        /// <summary>
        /// Starts from the full Items and lets each filter in turn narrow the working list, then
        /// publishes the result and closes the filter popup.
        /// </summary>
        private void ApplyFilters()
        {
            var filteredItems = Items;
            
            Filters.ForEach(filter =>
            {
                if (filter.Name == _toggleUncountedItemFilterName)
                {
                    // The cast relies on the filter that carries the toggle name being a
                    // ToggleFilter, as CreateFilters makes it.
                    if (((ToggleFilter)filter).IsChecked)
                    {
                        var cartItems = Cart.GetCartItems(CartName);

                        var newFilteredItems = new List<ICatalogItemViewModel>();
                        // The working list is copied so that removals never touch Items itself.
                        newFilteredItems.AddRange(filteredItems);

                        if (cartItems != null && cartItems.Any() && newFilteredItems.Any())
                        {
                            // Each cart line removes only the first non-category row with the same
                            // product id; if two rows share product 7 and the cart holds one line
                            // for it, one of those rows stays in the list.
                            foreach (var cartItem in cartItems)
                            {
                                var correspondingCatalogItem = newFilteredItems.FirstOrDefault(i => !i.IsCategory && i.Product.Id == cartItem.Product.Id);
                                if (correspondingCatalogItem != null)
                                {
                                    newFilteredItems.Remove(correspondingCatalogItem);
                                }
                            }
                        }

                        filteredItems = newFilteredItems.ToObservableCollection();                        
                    }
                }
                else if (filter.Name == _stockStatusFilterName)
                {
                    // The stock-status filter is looked up again by name instead of using the
                    // filter variable, and its selected option's Code drives the switch below.
                    var selectedStockStatus = ((ListSelectionFilter)Filters.FirstOrDefault(d => d.Name == _stockStatusFilterName))?.SelectedItem.Code;
                    var fromBranchId = Cart.GetCartFromBranchId(CartName);

                    // Stock is read from the inventory entry for the cart's from-branch. A
                    // quantity of 3 passes In Stock and a quantity of 0 passes Out Of Stock. With
                    // no entry for that branch, ?. yields null, the comparison is false, and the
                    // product is hidden under both options. Categories always pass.
                    switch (selectedStockStatus)
                    {
                        case InStockCode:
                            filteredItems = filteredItems.Where(i => i.IsCategory || i.SelectedVariation.Inventory.FirstOrDefault(inventory => inventory.BranchId == fromBranchId)?.StockQuantity > 0).ToObservableCollection();
                            break;
                        case OutOfStockCode:
                            filteredItems = filteredItems.Where(i => i.IsCategory || i.SelectedVariation.Inventory.FirstOrDefault(inventory => inventory.BranchId == fromBranchId)?.StockQuantity <= 0).ToObservableCollection();
                            break;
                    }
                }
            });

            // When no filter changed the list, this is the same Items instance and the setter
            // raises nothing, so DisplayedItems is raised explicitly afterwards.
            FilteredItems = filteredItems;
            DismissPopup();
            RaisePropertyChanged(() => DisplayedItems);
        }

        /// <summary>
        /// The filter panel opens on top of the shared popup, so both flags are set.
        /// </summary>
        private void ShowFilter()
        {
            IsPopupVisible = true;
            IsFilterVisible = true;
        }
        
        private void DismissPopup()
        {
            IsPopupVisible = false;
            IsFilterVisible = false;
        }
        
        /// <summary>
        /// An open popup is closed first and the back press is reported as handled; otherwise the
        /// base class handles back navigation.
        /// </summary>
        public override bool OnBack()
        {
            if (IsPopupVisible)
            {
                DismissPopup();
                
                return true;
            }

            return base.OnBack();
        }

        /// <summary>
        /// Any change to popup visibility, whether opening or closing, hides the filter panel if it
        /// is showing.
        /// </summary>
        protected override void OnPopupVisibilityChanged(bool isPopupVisible)
        {
            if (IsFilterVisible)
            {
                IsFilterVisible = false;
            }
        }
    }
}
