/*
 * Drives a catalog screen whose products go into a separate submission cart and carry reward point
 * information. Opening the topmost category refreshes categories, trade agreements, the price book
 * and visibilities. Every category load then fetches its products and, when a customer is
 * selected, their purchase limits. Products become reward item view models, flagged when they are
 * visible only to the signed-in rep, and are sorted by a comparer keyed on a sort mode. Adding to
 * the cart first validates quantities through the integrity service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Comparers;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels.Catalogs
{
    public class SubmissionCatalogViewModel : PellaDexCatalogViewModel
    {
        /// <summary>
        /// All dependencies except the reward and fetch services go to the base class; those two
        /// are kept here.
        /// </summary>
        public SubmissionCatalogViewModel(
            ICooldownService cooldown,
            ICatalogService catalog,
            IRewardService rewardService,
            IFeeService shipping,
            IPersonalizedCatalogService personalizedCatalogService,
            IProductRepository productRepository,
            IPersonalizedCatalogRepository personalizedCatalogRepository,
            IProductIntegrityService productIntegrity,
            IBranchRepository branchRepository,
            ICartService cart,
            IProductManagerService productManager,
            IFetchService fetchService
        ) : base(
            cooldown,
            catalog,
            shipping,
            personalizedCatalogService,
            productRepository,
            personalizedCatalogRepository,
            productIntegrity,
            branchRepository,
            cart,
            productManager)
        {
            this.RewardService = rewardService;
            this.FetchService = fetchService;
        }

        protected IFetchService FetchService { get; }
        protected IRewardService RewardService { get; }

        /// <summary>
        /// This getter always reports false. Loading feedback in this class comes from the
        /// Dialog.ShowLoading and HideLoading calls in FetchAndCacheAsync.
        /// </summary>
        public override bool IsBusy
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// These labels fill the sort action sheet. Except for Default, the chosen label is passed
        /// straight to the comparer as its sort mode.
        /// </summary>
        private List<string> sortingOptions = new List<string> { "Default", "Name", "SKU", "Stock Status" };
        private UomSelectionPopupParameter selectedItem;

        public UomSelectionPopupParameter SelectedItem
        {
            get
            {
                return selectedItem;
            }

            set
            {
                if (object.Equals(selectedItem, value))
                {
                    return;
                }
                selectedItem = value;
                this.RaisePropertyChanged(() => SelectedItem);
            }
        }

        /// <summary>
        /// ToItemViewModel passes this same literal to each product view model, so the two places
        /// must stay equal.
        /// </summary>
        public override string CartName => "SubmissionCart";

        private ObservableCollection<UomConversionItem> uomConversionItems;

        public ObservableCollection<UomConversionItem> UomConversionItems
        {
            get
            {
                return uomConversionItems;
            }
            set
            {
                if (object.Equals(UomConversionItems, value))
                {
                    return;
                }
                uomConversionItems = value;
                this.RaisePropertyChanged(() => UomConversionItems);
            }
        }


        /// <summary>
        /// The point configuration is fetched before base.Initialize is called, so product view
        /// models built later receive it. The location, variable-product and menu flags are
        /// assigned after that call.
        /// </summary>
        public override Task Initialize()
        {
            PointConfiguration = GetPointCongurationFromApi();            
            base.Initialize();
            IsLocationVisible = false;
            OnlyVariableProducts = true;
            if (IsDirectB2C)
            {
                IsMenuVisible = false;
            }
            return Task.CompletedTask;
        }

        public override void InitializeAndLoadTopmostCategory()
        {
            // The topmost category is id 0 with the localized Catalog title. Pushing it starts
            // both loads in PushCategoryAndLoad.
            RunInBackground(async () =>
            {
                TopmostCategoryId = 0;
                PushCategoryAndLoad(TopmostCategoryId, AppResource.Catalog);
            });
        }

        private Decimal totalLoyaltyPoint;
        public decimal TotalLoyaltyPoint
        {
            get
            {
                return totalLoyaltyPoint;
            }
            set
            {
                if (Decimal.Equals(totalLoyaltyPoint, value))
                {
                    return;
                }

                totalLoyaltyPoint = value;
                this.RaisePropertyChanged(() => TotalLoyaltyPoint);
            }

        }



        WpPointConfiguration pointConfiguration;
        public WpPointConfiguration PointConfiguration
        {
            get
            {
                return pointConfiguration;
            }
            private set
            {
                if (object.Equals(pointConfiguration, value))
                {
                    return;
                }
                pointConfiguration = value;
                this.RaisePropertyChanged(() => PointConfiguration);
            }
        }

        /// <summary>
        /// Each read of this property builds a new Command, which awaits the rewards history on the
        /// captured context.
        /// </summary>
        public ICommand ShowRewardsHistoryCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await ShowRewardsHistoryAsync().ConfigureAwait(true);
                });
            }
        }

        /// <summary>
        /// The map is empty, so no category id gets custom category logic in this catalog.
        /// </summary>
        protected override void SetSpecialCategoriesLogic()
        {
            SpecialCategoriesLogic = new Dictionary<int, Func<List<WpCategory>>>();
        }

        /// <summary>
        /// The map is empty, so no category id gets custom product logic here.
        /// </summary>
        protected override void SetSpecialCategoryProductLogic()
        {
            SpecialCategoryProductLogic = new Dictionary<int, Func<List<WpProduct>>>();
        }

        /// <summary>
        /// At the topmost category, this refreshes supporting data first, then fetches the current
        /// category's products and their purchase limits. On any exception it hides the loading
        /// dialog, passes the exception to HandleExceptionAsync and returns an empty list.
        /// </summary>
        protected override async Task<IList<ICatalogItem>> FetchAndCacheAsync(
            List<WpProduct> currentProducts, bool isForced)
        {
            var items = new List<ICatalogItem>();
            try
            {
                Dialog.ShowLoading();

                if (CurrentCategoryId == TopmostCategoryId)
                {
                    var categoriesTask = ProductRepository.FetchAndCacheCategoriesAsync(CurrentSupplier, isForced);

                    // we're running these parallely as they don't have any dependencies on each other
                    var tradeAgreementsTask =
                        PersonalizedCatalogRepository.FetchAndCacheProductTradeAgreementsAsync(
                            CurrentSupplier,
                            isForced,
                            false);
                    var priceBookTask =
                        PersonalizedCatalogRepository.FetchAndCachePriceBookAsync(CurrentSupplier, isForced);
                    var productVisibilitiesTask =
                        PersonalizedCatalogRepository.FetchAndCacheProductVisibilitiesAsync(
                            CurrentSupplier,
                            isForced);
                    var categoryVisibilitiesTask =
                        PersonalizedCatalogRepository.FetchAndCacheCategoryVisibilitiesAsync(
                            CurrentSupplier,
                            isForced);

                    // All five fetches were started above and run at the same time; only the
                    // awaiting is ordered. Categories are awaited first, then the four
                    // personalized catalog fetches together.
                    await categoriesTask.ConfigureAwait(true);
                    await Task.WhenAll(
                            tradeAgreementsTask,
                            priceBookTask,
                            productVisibilitiesTask,
                            categoryVisibilitiesTask)
                        .ConfigureAwait(true);
                }

                // This runs for every category, including the topmost one, after any supporting
                // data is cached.
                var products = await ProductRepository.FetchAndCacheProductsInCategoryAsync(
                        CurrentSupplier,
                        CurrentCategoryId)
                    .ConfigureAwait(true);
                await FetchAndCacheProductPurchaseLimitsInCategoryAsync(products, isForced).ConfigureAwait(true);
                items = new List<ICatalogItem>(products);

                Dialog.HideLoading();
                return items;
            }
            catch (Exception exception)
            {
                Dialog.HideLoading();
                await HandleExceptionAsync(exception);
            }
            // Control only reaches here after an exception, so items is still the empty list
            // created at the start.
            Dialog.HideLoading();
            return items;
        }

        /// <summary>
        /// Purchase limits are skipped when no customer is selected, when there are no products,
        /// for direct B2C sessions, and when UiUtils treats this view model as a submission cart.
        /// </summary>
        async Task FetchAndCacheProductPurchaseLimitsInCategoryAsync(IEnumerable<WpProduct> products, bool isForced)
        {
            if (this.SelectedUser == null)
            {
                return;
            }

            var productIds = products.Select(i => i.Id);
            if (!productIds.IsNullOrEmpty() && !IsDirectB2C && !UiUtils.IsSubmissionCart(this))
            {
                await PersonalizedCatalogRepository.FetchAndCacheProductPurchaseLimitsAsync(
                    CurrentSupplier,
                    SelectedUser.User,
                    CurrentCategoryId.ToString(),
                    productIds,
                    isForced);
            }
        }

        public override List<string> SortingOptions
        {
            get
            {
                return sortingOptions;
            }
        }

        protected override IList<IBoCatalogItemViewModel> SortItemViewModels(IEnumerable<IBoCatalogItemViewModel> catalogItems)
        {
            // The sort mode comes from cloud settings, or is empty when the settings or their
            // catalog section are missing.
            var comparer = new CatalogRewardProductItemViewModelComparer(Settings.CloudSettings?.SettingsCatalog?.CatalogSortMode ?? string.Empty);
            return catalogItems.OrderBy(vm => vm, comparer).ToList();
        }

        protected override async Task SortFilterSelectionAsync()
        {
            var result = await Dialog.ActionSheetAsync(AppResource.SortBy, AppResource.Cancel, null, null, SortingOptions.ToArray());

            if (result == AppResource.Cancel)
                return;
            // Default maps to the cloud settings' sort mode; any other label is used as the mode
            // itself. Items is replaced with a new sorted collection rather than reordered in
            // place.
            var comparer = new CatalogRewardProductItemViewModelComparer(result == "Default" ? Settings.CloudSettings.SettingsCatalog.CatalogSortMode : result);
            List<IBoCatalogItemViewModel> sortItems = Items.OrderBy(vm => vm, comparer).ToList();
            Items = new ObservableCollection<IBoCatalogItemViewModel>(sortItems);
        }

        protected override IList<IBoCatalogItemViewModel> ConvertToItemViewModels(IEnumerable<ICatalogItem> catalogItems, WpUser selectedUser)
        {
            // The branch id is read once and shared by every view model built in this batch.
            int branchId = GetBranchId();
            return catalogItems.Select(c => ToItemViewModel(c, branchId, selectedUser)).ToList();
        }

        protected override int GetBranchId()
        {
            // Branch 0 is used when no customer is selected.
            return this.Session.SelectedCustomer?.BranchId ?? 0;
        }

        private IBoCatalogItemViewModel ToItemViewModel(ICatalogItem catalogItem, int branchId, WpUser selectedUser)
        {
            if (catalogItem is WpProduct product)
            {
                var visibilities = this.PersonalizedCatalogRepository.GetProductVisibilities(CurrentSupplier, product.Id);
                // The product is marked rep-only when any of its visibility entries has the rep
                // role and belongs to the signed-in user. Missing visibility data leaves the flag
                // false. The flag is written onto the product object itself.
                product.IsVisibleToRepOnly = visibilities != null && visibilities.Any(visibility => visibility.IsRepRole && visibility.UserId == this.Session.CurrentUser.Id);
                return new CatalogRewardProductItemViewModel(product, branchId, selectedUser, "SubmissionCart", PointConfiguration, Settings, ProductIntegrity, RewardService, Session);
            }
            // Any item that is not a WpProduct is wrapped as a category.
            return new CatalogCategoryItemViewModel(catalogItem as WpCategory);
        }

        /// <summary>
        /// Copies the entered quantity and the chosen attribute option onto the rebuilt view model,
        /// so a reload keeps the user's pending input. Both casts assume reward product view
        /// models.
        /// </summary>
        protected override void PopulateItemWithPreviousValue(IBoCatalogItemViewModel oldItem, IBoCatalogItemViewModel newItem)
        {
            var newItemVm = newItem as CatalogRewardProductItemViewModel;
            var oldItemVm = oldItem as CatalogRewardProductItemViewModel;

            newItemVm.Quantity = oldItemVm.Quantity;

            newItemVm.SelectedVisibleAttributeOption = oldItemVm.SelectedVisibleAttributeOption;
        }



        protected override void AddToCart(IBoCatalogItemViewModel item)
        {
            var itemVm = item as CatalogRewardProductItemViewModel;

            // This runs in the background. Invalid quantities raise an alert on the foreground and
            // leave the cart unchanged, and a zero quantity that passes validation does nothing. A
            // valid nonzero quantity is turned into a cart line, the entered quantity is reset to
            // 0, and the line is added to this catalog's cart. The cart display is then refreshed
            // and an ItemAddedToCart message is sent.
            RunInBackground(() =>
            {
                var metas = ProductIntegrity.GetProductQuantityMetas(itemVm.Product, itemVm.Quantity, itemVm.SelectedVariation, GetBranchId());
                IList<ProductQuantityMeta> invalidMetas = ProductIntegrity.GetInvalidProductQuantityMetas(metas);

                if (invalidMetas.Any())
                {
                    string message = ProductIntegrity.GetErrorTextForInvalidItems(invalidMetas);

                    RunInForeground(async () =>
                    {
                        await Dialog.AlertAsync(message).ConfigureAwait(true);
                    });
                }

                else if (itemVm.Quantity != 0m)
                {
                    CartLineItem cartLineItem = itemVm.ToCartItem();
                    itemVm.Quantity = 0m;

                    Cart.AddToCart(cartLineItem, this.CartName);

                    UpdateDisplayCartInformation();
                    MessagingCenter.Send<object, CartLineItem>(this, "ItemAddedToCart", cartLineItem);
                }
            }, false, true);
        }

        /// <summary>
        /// SelectedItem is always updated. The popup opens only for reward product items that
        /// already have a selected attribute option, after their UOM conversion rows are copied
        /// into a fresh collection.
        /// </summary>
        protected override void SelectAttributeOptionPopup(UomSelectionPopupParameter item)
        {
            SelectedItem = item;
            if (item.Item is CatalogRewardProductItemViewModel)
            {
                this.UomConversionItems = new ObservableCollection<UomConversionItem>();
                this.UomConversionItems.AddRange(SelectedItem.UomConversionItems);

                if (!string.IsNullOrEmpty(SelectedItem.SelectedAttributeOption))
                {
                    RaisePropertyChanged(() => SelectedItem);
                    // The UomConversionItems setter raised its change while the collection was
                    // still empty, so the change is raised again here to make bindings read the
                    // filled rows.
                    RaisePropertyChanged(() => UomConversionItems);
                    CurrentBottomPopup = PopupType.UomConversionRate;
                    IsPopupVisible = true;
                }
            }
        }


        /// <summary>
        /// Closes the popup and applies the chosen option to the item that opened it. SelectedItem
        /// must already have been set by SelectAttributeOptionPopup.
        /// </summary>
        protected override void SelectAttributeOption(string attributeOption)
        {
            IsPopupVisible = false;
            var itemVm = SelectedItem.Item;
            if (itemVm is CatalogRewardProductItemViewModel)
            {
                (itemVm as CatalogRewardProductItemViewModel).SelectedVisibleAttributeOption = attributeOption;
            }

        }

        /// <summary>
        /// When an explicit catalog download is required, the product download popup is shown
        /// instead of reloading. Otherwise Initialize runs again, refetching the point
        /// configuration, before the base reload, and any exception goes to HandleException.
        /// </summary>
        public override async Task ReloadAsync()
        {
            if (IsCatalogExplicitDownloadRequired)
            {
                IsBusy = false;
                CurrentPopupWindow = PopupTemplate.ProductDownload;
                IsPopupWindowVisible = true;
                return;
            }

            try
            {
                await this.Initialize().ConfigureAwait(true);
                await base.ReloadAsync();
            }
            catch (Exception exception)
            {
                this.HandleException(exception);
            }
        }

        /// <summary>
        /// The displayed items are cleared, then FirstLoad and the API fetch start in separate
        /// background runs. An exception while pushing or clearing is passed to HandleException.
        /// </summary>
        protected override void PushCategoryAndLoad(int categoryId, string categoryName)
        {
            try
            {
                PushCategory(categoryId, categoryName);
                Items.Clear();
                RunInBackground(() => FirstLoad());
                RunInBackground(async () => await LoadProductsViaApiAsync(categoryId).ConfigureAwait(true), false);
            }
            catch (Exception exception)
            {
                this.HandleException(exception);
            }
        }

        async Task LoadProductsViaApiAsync(int categoryId)
        {
            // After the delay, the fetch runs with isForced set to true. Its results go to
            // SecondLoad along with the category id this load was started for.
            await Task.Delay(500).ConfigureAwait(true);
            var currentProducts = GetCurrentCategoryRawProducts(categoryId);
            var catalogItems = await FetchAndCacheAsync(currentProducts, true).ConfigureAwait(true);
            SecondLoad(categoryId, catalogItems);
        }
    }
}
