/*
 * Drives a catalog screen that browses categories, opens or picks products, and adds them to a
 * named cart. Tapping an item goes through SelectItem, which drills into a subcategory, hands the
 * item to another screen in selection mode, or opens item details. Adding goes through AddToCart,
 * which validates quantities with ProductIntegrity before writing to Cart and announcing each
 * added line over MessagingCenter. Products with bulk variation input go to a wholesale popup
 * instead, whose lines are validated and added in one batch. Two flags share one popup, so showing
 * one view clears the other, and OnBack closes the popup before leaving the page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// Passes itself to the BaseCatalogProductItemViewModel helpers that produce the cart icon and
    /// answer the minimum stock holding check.
    /// </summary>
    public class CatalogViewModel : BaseCatalogViewModel, IAddToCartContainer
    {
        /// <summary>
        /// These two flags choose what the shared popup shows; ShowUserDetails and
        /// ShowWholesaleProductDetails set them so that only one is true at a time.
        /// </summary>
        private bool _ShouldShowUserDetails;
        private bool _ShouldShowWholesaleProductDetails;
        /// <summary>
        /// Replaced with a new instance each time a bulk-input product is added, and read by
        /// DismissPopupAsync to decide whether to ask before discarding.
        /// </summary>
        private WholesaleProductDetailsItemViewModel _WholesaleProductDetailsItemViewModel;

        /// <summary>
        /// Every service is handed straight to the base class; this class stores no references of
        /// its own.
        /// </summary>
        public CatalogViewModel(
            IPersonalizedCatalogRepository personalizedCatalogRepository,
            IProductRepository productRepository,
            IProductIntegrityService productIntegrity,
            ICartService cart,
            IBarcodeScannerService barcodeScanner,
            IExternalBarcodeScannerSubscriber externalBarcodeScannerSubscriber,
            ILineItemPriceExecutor lineItemPriceExecutor,
            IBranchRepository branchRepository,
            ICartIntegrityService cartIntegrity,
            IStockCountRepository stockCountRepository,
            ITaxService tax,
            IFeeService shipping,
            ILoyaltyPointRepository loyaltyPoint,
            IRewardService rewardService,
            IPersonalizedCatalogService personalizedCatalogService,
            ITradeAgreementService tradeAgreement,
            ILuceneSearchService lucene,
            ICameraService camera,
            IProductManagerService productManager,
            ITradeAgreementV2Service tradeAgreementV2)
           : base(
               personalizedCatalogRepository,
               productRepository,
               productIntegrity,
               cart,
               barcodeScanner,
               externalBarcodeScannerSubscriber,
               lineItemPriceExecutor,
               branchRepository,
               cartIntegrity,
               stockCountRepository,
               tax,
               shipping,
               loyaltyPoint,
               rewardService,
               personalizedCatalogService,
               tradeAgreement,
               lucene,
               camera,
               productManager,
               tradeAgreementV2)
        {
        }

        #region Public Properties

        public bool IsHeaderMenuButtonVisible
        {
            get
            {
                // Don't show the Hamburger icon while in Stock Operation. We need all the space in the toolbar to accommodate
                // Discard and Save.
                return !IsStockOperation && IsMenuVisible;
            }
        }

        #region Popup Visibility Properties

        public bool ShouldShowUserDetails
        {
            get { return _ShouldShowUserDetails; }
            set
            {
                // Skipping equal values avoids raising PropertyChanged when nothing changed.
                if (_ShouldShowUserDetails == value)
                    return;

                _ShouldShowUserDetails = value;
                RaisePropertyChanged(() => ShouldShowUserDetails);
            }
        }

        public bool ShouldShowWholesaleProductDetails
        {
            get { return _ShouldShowWholesaleProductDetails; }
            set
            {
                if (_ShouldShowWholesaleProductDetails == value)
                    return;

                _ShouldShowWholesaleProductDetails = value;
                RaisePropertyChanged(() => ShouldShowWholesaleProductDetails);
            }
        }

        #endregion

        #region Item Details Properties

        public WholesaleProductDetailsItemViewModel WholesaleProductDetailsItemViewModel
        {
            get { return _WholesaleProductDetailsItemViewModel; }
            set
            {
                if (Equals(_WholesaleProductDetailsItemViewModel, value))
                    return;

                _WholesaleProductDetailsItemViewModel = value;
                RaisePropertyChanged(() => WholesaleProductDetailsItemViewModel);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each read of these properties builds a new Command, so a binding uses whichever instance
        /// existed when it read the property.
        /// </summary>
        public ICommand AddWholesaleProductToCartCommand =>
            new Command<WholesaleProductDetailsItemViewModel>(AddWholesaleProductToCart);

        public ICommand DismissPopupCommand => new Command(async () => await DismissPopupAsync());
        public ICommand ShowUserDetailsCommand => new Command(ShowUserDetails);
        public ICommand ShowRewardsHistoryCommand => new Command(async () => await ShowRewardsHistoryAsync());

        #endregion

        /// <summary>
        /// Gives the value the item's entry quantity is reset to after adding: zero for an ordinary
        /// cart, otherwise the minimum stock holding quantity for the product and variation,
        /// computed with an entered quantity of zero. In the older trade agreement path, a product
        /// with no selected variation is looked up with variation id 0.
        /// </summary>
        private decimal GetDefaultQuantity(WpProduct product, WpVariation selectedVariation)
        {
            if (!IsMinimumStockHoldingCart)
                return decimal.Zero;

            var variationId = selectedVariation?.Id ?? 0;

            // The V2 service answers whenever the site setting enables it; otherwise the older
            // trade agreement service is used.
            if (IsTradeAgreementV2Enabled)
                return GetMinimumStockHoldingQuantityV2(product, selectedVariation, decimal.Zero);

            return TradeAgreement.GetMinimumStockHoldingQuantity(product, variationId, decimal.Zero);
        }

        public string AddToCartIcon => BaseCatalogProductItemViewModel.GetAddToCartIcon(this);
        private bool IsMinimumStockHoldingCart => BaseCatalogProductItemViewModel.IsMinimumStockHoldingCart(this);

        #endregion

        #region Public Methods

        /// <summary>
        /// The search header is turned on before the base class initializes.
        /// </summary>
        public override Task Initialize()
        {
            // The Lucene Search header in Catalog will be needed here.
            IsSearchVisible = true;
            return base.Initialize();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Runs in the background inside EnsureSingleNavigationAsync and has three outcomes. A
        /// category opens a new CatalogViewModel for that category. In selection mode the item is
        /// sent as ProductSelected. Anything else opens ItemDetailsViewModel. AddToCart also calls
        /// this for composite products, so those end up on item details or are picked, not put in
        /// the cart.
        /// </summary>
        protected override void SelectItem(ICatalogItemViewModel item)
        {
            RunInBackground(() => EnsureSingleNavigationAsync(async () =>
            {
                if (item.IsCategory)
                {
                    var catalogParameter = GetCatalogParameter(item);
                    await Navigation.Navigate<CatalogViewModel, CatalogParameter>(catalogParameter);
                    return;
                }

                if (IsSelectionMode)
                {
                    // ProductSelected is sent before ShouldCloseCatalogViews, so listeners receive
                    // the item before the catalog views are asked to close.
                    MessagingCenter.Send<object, ICatalogItemViewModel>(this, "ProductSelected", item);
                    MessagingCenter.Send<object>(this, "ShouldCloseCatalogViews");
                    return;
                }

                var itemDetailsParameter = GetItemDetailsParameter(item);
                await Navigation.Navigate<ItemDetailsViewModel, ItemDetailsParameter>(itemDetailsParameter);
            }), false, false);
        }

        /// <summary>
        /// Quantity and FocQuantity are handled independently, so one call can add up to two cart
        /// lines, each announced with ItemAddedToCart; a zero in either field skips that part. The
        /// bulk-input, validation and composite checks come first, and each of them ends the whole
        /// call.
        /// </summary>
        protected override void AddToCart(ICatalogItemViewModel item)
        {
            RunInBackground(() =>
            {
                var product = item.Product;
                var selectedVariation = item.SelectedVariation;

                // A null BulkVariationInput counts as disabled; an enabled one opens the wholesale
                // popup instead of adding anything.
                if (product.BulkVariationInput?.IsEnabled == true)
                {
                    ShowWholesaleProductDetails(product);
                    return;
                }

                // Builds quantity metas for the entered quantity at the current branch. Any
                // invalid meta stops the add, and its error text is shown in an alert through
                // RunInForeground.
                var productQuantityMetas =
                    ProductIntegrity.GetProductQuantityMetas(product, item.Quantity, selectedVariation, GetBranchId());

                var invalidProductQuantityMetas =
                    ProductIntegrity.GetInvalidProductQuantityMetas(productQuantityMetas);

                if (invalidProductQuantityMetas.Any())
                {
                    var message = ProductIntegrity.GetErrorTextForInvalidItems(invalidProductQuantityMetas);
                    RunInForeground(async () => await Dialog.AlertAsync(message), false);
                    return;
                }

                // Composite items must select a sub item.
                if (product.IsComposite)
                {
                    SelectItem(item);
                    return;
                }

                if (item.Quantity != decimal.Zero)
                {
                    var cartLineItem = item.ToCartItem();

                    // A bundle has no selected variation and is never a base variation, so the
                    // mixed SKU check is skipped for it.
                    if (selectedVariation != null && ProductIntegrity.IsVariationBaseVariation(product, selectedVariation.Id))
                    {
                        // Trade agreement needs to be performed in order for the IsMixedSkuGroup() check to be properly working.
                        TradeAgreement.GetDynamicTradeAgreementPrice(product, selectedVariation, item.Quantity);
                        // Flagged when any pricing for this variation's id is a mixed group; for
                        // example, a pricing with ProductId equal to the variation id and
                        // IsMixedGroup true sets the flag.
                        cartLineItem.IsPartOfMixedSkuGroup = product.TradeAgreementPricings.Any(i => i.ProductId == selectedVariation.Id && i.IsMixedGroup);
                    }

                    // The entry field is reset after the cart line is built. For example, an
                    // ordinary cart goes back to 0, while a minimum stock holding cart goes back
                    // to that product's minimum holding quantity.
                    item.Quantity = GetDefaultQuantity(product, selectedVariation);

                    // When the feature is minimum stock holdings
                    if (IsMinimumStockHoldingCart)
                        Cart.UpdateQuantityOnSameSku(cartLineItem, CartName);
                    else
                        Cart.AddToCart(cartLineItem, CartName);

                    // The display is refreshed after the cart write and before the message goes
                    // out.
                    UpdateDisplayCartInformation();
                    MessagingCenter.Send<object, CartLineItem>(this, "ItemAddedToCart", cartLineItem);
                }

                // This line is built with ToCartItem(true) and always goes through Cart.AddToCart,
                // even in a minimum stock holding cart. FocQuantity is then reset to zero, not to
                // the default quantity.
                if (item.FocQuantity != decimal.Zero)
                {
                    var cartLineItem = item.ToCartItem(true);
                    item.FocQuantity = decimal.Zero;
                    Cart.AddToCart(cartLineItem, CartName);
                    UpdateDisplayCartInformation();
                    MessagingCenter.Send<object, CartLineItem>(this, "ItemAddedToCart", cartLineItem);
                }
            });
        }

        #endregion

        #region Private

        /// <summary>
        /// Validation covers every line item, and the loop below reads every line item.
        /// Lines with zero quantity are skipped, and all lines are added to the cart in one call.
        /// </summary>
        private void AddWholesaleProductToCart(WholesaleProductDetailsItemViewModel item)
        {
            // CanAddToCart is checked only after validation passes, so an invalid line produces an
            // alert even when nothing would be added.
            RunInBackground(() =>
            {
                var productQuantityMetas = item.LineItems
                    .Select(x => x.ConvertToProductQuantityMeta()).ToList();

                var invalidProductQuantityMetas = ProductIntegrity.GetInvalidProductQuantityMetas(productQuantityMetas);

                if (invalidProductQuantityMetas.Any())
                {
                    var message = ProductIntegrity.GetErrorTextForInvalidItems(invalidProductQuantityMetas);
                    RunInForeground(async () => await Dialog.AlertAsync(message), false);
                    return;
                }

                if (!item.CanAddToCart)
                    return;

                // Set before the lines are built and not cleared in this method.
                item.IsAddToCartInProgress = true;

                var cartLineItems = new List<CartLineItem>();
                foreach (var lineItem in item.LineItems)
                {
                    if (lineItem.Quantity == decimal.Zero)
                        continue;

                    var cartLineItem = item.ToCartLineItem(lineItem);
                    cartLineItems.Add(cartLineItem);
                    // ItemAddedToCart goes out for each line inside the loop, before the single
                    // Cart.AddToCart call for the whole list.
                    MessagingCenter.Send<object, CartLineItem>(this, "ItemAddedToCart", cartLineItem);
                }

                Cart.AddToCart(cartLineItems, CartName);
                UpdateDisplayCartInformation();
                // Only popup visibility is cleared here; ShouldShowWholesaleProductDetails and the
                // item view model keep their values until another popup is opened.
                IsPopupVisible = false;
            });
        }

        /// <summary>
        /// The user details flag is cleared first so the shared popup shows only wholesale content.
        /// A fresh view model is then built with the branch, currency symbol, price visibility and
        /// cart name before the popup becomes visible.
        /// </summary>
        private void ShowWholesaleProductDetails(WpProduct product)
        {
            ShouldShowUserDetails = false;

            ShouldShowWholesaleProductDetails = true;
            WholesaleProductDetailsItemViewModel = new WholesaleProductDetailsItemViewModel(
                    product,
                    GetBranchId(),
                    CurrencySymbol,
                    CanViewPrice,
                    CartName);

            IsPopupVisible = true;
        }

        /// <summary>
        /// The wholesale flag is cleared, but its view model is kept.
        /// </summary>
        private void ShowUserDetails()
        {
            ShouldShowUserDetails = true;
            ShouldShowWholesaleProductDetails = false;
            IsPopupVisible = true;
        }

        /// <summary>
        /// When the wholesale view is open and CanAddToCart is true, the user must confirm the
        /// discard; declining leaves the popup and both flags unchanged. The user details view
        /// closes without asking.
        /// </summary>
        private async Task DismissPopupAsync()
        {
            if (ShouldShowWholesaleProductDetails)
            {
                if (WholesaleProductDetailsItemViewModel.CanAddToCart)
                {
                    var question = AppResource.DiscardSelectedItemsQuestion;
                    if (!await Dialog.ConfirmAsync(question))
                        return;
                }

                ShouldShowWholesaleProductDetails = false;
            }

            IsPopupVisible = false;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Returns true so the back press counts as handled while a popup is open.
        /// DismissPopupAsync is started but not awaited, so this returns before any confirmation is
        /// answered; if the user declines, both the popup and the page stay.
        /// </summary>
        public override bool OnBack()
        {
            // Dismiss any popups first before popping the page.
            if (IsPopupVisible)
            {
                DismissPopupAsync();
                return true;
            }

            return base.OnBack();
        }

        /// <summary>
        /// Rewards history opens only in redeem mode; otherwise the command does nothing.
        /// </summary>
        protected override async Task ShowRewardsHistoryAsync()
        {
            if (!IsRedeemMode)
                return;

            await base.ShowRewardsHistoryAsync();
        }

        #endregion

        #region Trade Agreement V2

        /// <summary>
        /// Any null link in the settings chain yields false.
        /// </summary>
        public bool IsTradeAgreementV2Enabled => Settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled == true;

        /// <summary>
        /// Packs the product and the variation, which may be null, into the dependent-variable
        /// model that the V2 service takes.
        /// </summary>
        private decimal GetMinimumStockHoldingQuantityV2(WpProduct product, WpVariation selectedVariation, decimal enteredStockQuantity)
        {
            var dependentModel = new TradeAgreementDependentVariableModel
            {
                Product = product,
                Variation = selectedVariation
            };

            return TradeAgreementV2.GetMinimumStockHoldingQuantity(dependentModel, enteredStockQuantity);
        }

        #endregion
    }
}
