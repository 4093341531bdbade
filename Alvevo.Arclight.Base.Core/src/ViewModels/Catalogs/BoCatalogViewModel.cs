/*
 * Runs a catalog screen that turns catalog entries into item view models by product kind, gates
 * price editing on user permissions, and adds items to a named cart after quantity, stock, licence
 * and purchase-limit checks. The add paths put lines into the cart and broadcast
 * "ItemAddedToCart". This view model subscribes to that message itself, so each broadcast also
 * recomputes the shipping progress bar and writes the shipping method back to the cart. The
 * progress bar compares the cart total with minimum-order and free-shipping thresholds from the
 * fee service. Purchase-limit and mixed-SKU checks go to one of two trade agreement services,
 * chosen by a cloud setting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Humanizer;
using MvvmCross;
using MvvmCross.ViewModels;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.SharedLibrary.Services;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;
using MessagingCenter = Xamarin.Forms.MessagingCenter;

namespace Alvevo.Arclight.Base.Core.ViewModels.Catalogs
{
    /// <summary>
    /// Cart, Shipping, ProductIntegrity, Session, Settings, Dialog, Navigation and the popup state
    /// are used here but not declared in this class, so they are inherited. This class adds pricing
    /// permissions, shipping progress and trade-agreement-aware adding on top of them.
    /// </summary>
    public class BoCatalogViewModel : PellaDexCatalogViewModel
    {
        #region Fields
        /// <summary>
        /// Services stored by the constructor. Each is exposed through a protected property whose
        /// private setter raises change notification only when the reference differs.
        /// </summary>
        private ITaxService tax;
        private ICartIntegrityService cartIntegrity;
        private ILineItemPriceExecutor lineItemPriceExecutor;
        private IRewardService rewardService;
        private ITradeAgreementService tradeAgreement;
        private ITradeAgreementV2Service tradeAgreementV2;
        private IDatabaseService databaseService;
        /// <summary>
        /// Permission flags computed in SetSettings. They are copied into item view models when
        /// those are built.
        /// </summary>
        private bool canEditPrice;
        private bool canViewPriceHistory;
        private bool canEditPackageProductPrice;
        /// <summary>
        /// Popup state for choosing a unit of measure. SelectAttributeOptionPopup writes it and
        /// SelectAttributeOption reads it.
        /// </summary>
        private UomSelectionPopupParameter selectedItem;
        private ObservableCollection<UomConversionItem> uomConversionItems;
        /// <summary>
        /// Values written by UpdateShippingMethodProgressUi and bound by the progress bar.
        /// </summary>
        private bool isProgressVisible;
        private string progressDescriptionText;
        private decimal progressPercentage;
        private CartProgressStatus progressStatus;
        private ShippingMethodOption selectedShippingMethodOption;
        private WholesaleProductDetailsItemViewModel wholesaleProductDetailsItemViewModel;
        #endregion

        #region Properties
        /// <summary>
        /// Handed to each product item view model that ToItemViewModel builds.
        /// </summary>
        protected ITaxService Tax
        {
            get => tax;
            private set
            {
                if (Equals(tax, value))
                {
                    return;
                }

                tax = value;
                RaisePropertyChanged(() => Tax);
            }
        }

        /// <summary>
        /// Turns a cart line into a free-of-charge line when a FOC quantity is added. It is also
        /// handed to variable product item view models.
        /// </summary>
        protected ICartIntegrityService CartIntegrity
        {
            get => cartIntegrity;
            private set
            {
                if (Equals(cartIntegrity, value))
                {
                    return;
                }

                cartIntegrity = value;
                RaisePropertyChanged(() => CartIntegrity);
            }
        }

        /// <summary>
        /// Handed to each product item view model that ToItemViewModel builds.
        /// </summary>
        protected ILineItemPriceExecutor LineItemPriceExecutor
        {
            get => lineItemPriceExecutor;
            private set
            {
                if (Equals(lineItemPriceExecutor, value))
                {
                    return;
                }

                lineItemPriceExecutor = value;
                RaisePropertyChanged(() => LineItemPriceExecutor);
            }
        }

        /// <summary>
        /// Handed to each product item view model that ToItemViewModel builds.
        /// </summary>
        protected IRewardService RewardService
        {
            get => rewardService;
            private set
            {
                if (Equals(rewardService, value))
                {
                    return;
                }

                rewardService = value;
                RaisePropertyChanged(() => RewardService);
            }
        }

        /// <summary>
        /// Purchase-limit lookups used only while IsTradeAgreementV2Enabled is false.
        /// </summary>
        protected ITradeAgreementService TradeAgreement
        {
            get => tradeAgreement;
            private set
            {
                if (Equals(tradeAgreement, value))
                {
                    return;
                }

                tradeAgreement = value;
                RaisePropertyChanged(() => TradeAgreement);
            }
        }

        /// <summary>
        /// Purchase-limit and mixed-group matching used only while IsTradeAgreementV2Enabled is
        /// true.
        /// </summary>
        protected ITradeAgreementV2Service TradeAgreementV2
        {
            get => tradeAgreementV2;
            private set
            {
                if (Equals(tradeAgreementV2, value))
                {
                    return;
                }

                tradeAgreementV2 = value;
                RaisePropertyChanged(() => TradeAgreementV2);
            }
        }

        /// <summary>
        /// Handed to each product item view model that ToItemViewModel builds.
        /// </summary>
        protected IDatabaseService DatabaseService
        {
            get => databaseService;
            private set
            {
                if (Equals(databaseService, value))
                {
                    return;
                }

                databaseService = value;
                RaisePropertyChanged(() => DatabaseService);
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The services shared with the base class are forwarded to it. The remaining ones are
        /// stored through the private setters below.
        /// </summary>
        public BoCatalogViewModel(
            ITradeAgreementService tradeAgreement,
            ICooldownService cooldown,
            ICatalogService catalog,
            ITaxService tax,
            ICartIntegrityService cartIntegrity,
            ILineItemPriceExecutor lineItemPriceExecutor,
            IRewardService rewardService,
            IFeeService shipping,
            IPersonalizedCatalogService personalizedCatalogService,
            IProductRepository productRepository,
            IPersonalizedCatalogRepository personalizedCatalogRepository,
            IProductIntegrityService productIntegrity,
            IBranchRepository branchRepository,
            ICartService cart,
            IProductManagerService productManager,
            ITradeAgreementV2Service tradeAgreementV2,
            IDatabaseService databaseService) : base(cooldown, catalog, shipping, personalizedCatalogService, productRepository, personalizedCatalogRepository, productIntegrity, branchRepository, cart, productManager)
        {
            TradeAgreement = tradeAgreement;
            Tax = tax;
            CartIntegrity = cartIntegrity;
            LineItemPriceExecutor = lineItemPriceExecutor;
            RewardService = rewardService;
            TradeAgreementV2 = tradeAgreementV2;
            DatabaseService = databaseService;

            //  this is prevent other viewmodel methods saving the cart in database (only when viewmodel appeared)
            Cart.ShouldPreventSavingCartToDatabase = true;
        }
        #endregion

        #region Methods

        /// <summary>
        /// After base preparation has run, copies the cart name from the navigation parameter onto
        /// InitialParameter.
        /// </summary>
        public override void Prepare(CatalogParameter parameter)
        {
            base.Prepare(parameter);

            InitialParameter.CartName = parameter.CartName;
        }

        /// <summary>
        /// UpdateShippingMethodProgressUi first reads the method stored in the cart into
        /// SelectedShippingMethodOption. Only then does UpdateShippingMethodOptionToCart push that
        /// option, with its shipping and insurance lines, back to the cart. Reversing the two would
        /// push whatever option was selected before the cart was read.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();

            UpdateShippingMethodProgressUi();
            UpdateShippingMethodOptionToCart();
        }

        public override void ViewAppeared()
        {
            // The flag is raised only around base.ViewAppeared, so cart saves triggered there are
            // suppressed. It is cleared afterwards so later edits persist. Because the constructor
            // also sets it, saving stays suppressed from construction until the view first
            // appears.
            Cart.ShouldPreventSavingCartToDatabase = true;
            base.ViewAppeared();
            Cart.ShouldPreventSavingCartToDatabase = false;
        }

        /// <summary>
        /// Both messages trigger the same refresh pair. The add methods below send
        /// "ItemAddedToCart" themselves, so every line they add also runs this handler, in addition
        /// to any explicit refresh those methods perform.
        /// </summary>
        protected override void SubscribeToMessagingCenter()
        {
            base.SubscribeToMessagingCenter();

            MessagingCenter.Subscribe<object, CartLineItem>(this, "ItemAddedToCart",
                (sender, cartItem) =>
                {
                    UpdateShippingMethodProgressUi();
                    UpdateShippingMethodOptionToCart();
                });

            MessagingCenter.Subscribe<object>(this, "UpdateShippingMethodProgress",
                (sender) =>
                {
                    UpdateShippingMethodProgressUi();
                    UpdateShippingMethodOptionToCart();
                });
        }

        /// <summary>
        /// The generic arguments and message names must match the Subscribe calls exactly, or those
        /// subscriptions stay registered for this instance.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();

            MessagingCenter.Unsubscribe<object, CartLineItem>(this, "ItemAddedToCart");
            MessagingCenter.Unsubscribe<object>(this, "UpdateShippingMethodProgress");
        }

        protected override void SetSettings()
        {
            // CanViewPrice is read only after base.SetSettings has run.
            base.SetSettings();

            ShouldShowShippingProgressBar = Settings.ShouldShowShippingProgressBar;

            // A current user must be present; the Can calls below dereference it.
            var user = Session.CurrentUser;


            // Each edit permission needs both the capability and price visibility. A user with
            // "edit_prices" but without CanViewPrice gets CanEditPrice false.
            CanEditPrice = user.Can("edit_prices") && CanViewPrice;
            CanViewPriceHistory = user.Can("read_price_histories") && CanViewPrice;
            CanEditPackageProductPrice = user.Can("edit_bundle_prices") && CanViewPrice;
        }

        /// <summary>
        /// Starts the base initialization and returns a completed task at once. The base task is
        /// not awaited, so callers continue before its work finishes.
        /// </summary>
        public override Task Initialize()
        {
            base.Initialize();

            return Task.CompletedTask;
        }
        #endregion

        #region DB Properties

        public override string Title
        {
            get { return AppResource.Catalog; }
        }

        /// <summary>
        /// Passed by value into wholesale and variable item view models when they are built.
        /// Changing it afterwards does not reach items that already exist.
        /// </summary>
        public bool CanEditPrice
        {
            get => canEditPrice;
            private set
            {
                if (canEditPrice == value)
                {
                    return;
                }

                canEditPrice = value;
                RaisePropertyChanged(() => CanEditPrice);
            }
        }

        /// <summary>
        /// Passed by value into wholesale and variable item view models when they are built.
        /// </summary>
        public bool CanViewPriceHistory
        {
            get => canViewPriceHistory;
            private set
            {
                if (canViewPriceHistory == value)
                {
                    return;
                }

                canViewPriceHistory = value;
                RaisePropertyChanged(() => CanViewPriceHistory);
            }
        }

        /// <summary>
        /// Private, and used only for composite and bundle items. ToItemViewModel passes it into
        /// both of their permission arguments.
        /// </summary>
        private bool CanEditPackageProductPrice
        {
            get => canEditPackageProductPrice;
            set
            {
                if (canEditPackageProductPrice == value)
                {
                    return;
                }

                canEditPackageProductPrice = value;
                RaisePropertyChanged(() => CanEditPackageProductPrice);
            }
        }
        #endregion

        #region Singleton Fields

        // attribute option popup field
        public UomSelectionPopupParameter SelectedItem
        {
            // Compared with Equals, so assigning an equal parameter raises no notification.
            get => selectedItem;
            set
            {
                if (Equals(selectedItem, value))
                {
                    return;
                }

                selectedItem = value;
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        // uom conversion item popup field
        public ObservableCollection<UomConversionItem> UomConversionItems
        {
            get => uomConversionItems;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference
                // comparison. Only a different instance gets past it and raises the change.
                if (Equals(UomConversionItems, value))
                {
                    return;
                }

                uomConversionItems = value;
                RaisePropertyChanged(() => UomConversionItems);
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Creates a new Command on every read.
        /// </summary>
        public ICommand ClosePopupCommand
        {
            get { return new Command(() => ClosePopup()); }
        }

        /// <summary>
        /// Creates a new Command on every read; it opens the shipping method action sheet.
        /// </summary>
        public ICommand SelectShippingMethodOptionCommand
        {
            get { return new Command(() => SelectShippingMethodOption()); }
        }
        #endregion

        #region Methods Helper

        private void ClosePopup()
        {
            IsPopupVisible = false;
        }

        #endregion

        #region Progress Bar and Shipping Options

        /// <summary>
        /// Shown when at least one delivery threshold is known. Self pick-up hides it.
        /// </summary>
        public bool IsProgressVisible
        {
            get { return isProgressVisible; }
            set
            {
                if (isProgressVisible == value)
                {
                    return;
                }

                isProgressVisible = value;
                RaisePropertyChanged(() => IsProgressVisible);
            }
        }

        public string ProgressDescriptionText
        {
            get => progressDescriptionText;
            set
            {
                if (progressDescriptionText == value)
                {
                    return;
                }

                progressDescriptionText = value;
                RaisePropertyChanged(() => ProgressDescriptionText);
            }
        }

        /// <summary>
        /// Holds -1 when no minimum order amount could be found, 100 once the minimum is met, and
        /// otherwise the percentage reached.
        /// </summary>
        public decimal ProgressPercentage
        {
            get => progressPercentage;
            set
            {
                if (progressPercentage == value)
                {
                    return;
                }

                progressPercentage = value;
                RaisePropertyChanged(() => ProgressPercentage);
            }
        }

        /// <summary>
        /// Set to Success or High by UpdateShippingMethodProgressUi. It is left unchanged when no
        /// threshold is known.
        /// </summary>
        public CartProgressStatus ProgressStatus
        {
            get => progressStatus;
            set
            {
                if (progressStatus == value)
                {
                    return;
                }

                progressStatus = value;
                RaisePropertyChanged(() => ProgressStatus);
            }
        }

        /// <summary>
        /// Compared by enum value. It also raises a change for SelectShippingMethodOptionCommand,
        /// so bindings on that property are read again.
        /// </summary>
        public ShippingMethodOption SelectedShippingMethodOption
        {
            get => selectedShippingMethodOption;
            set
            {
                if (selectedShippingMethodOption == value)
                {
                    return;
                }

                selectedShippingMethodOption = value;
                RaisePropertyChanged(() => SelectShippingMethodOptionCommand);
                RaisePropertyChanged(() => SelectedShippingMethodOption);
            }
        }

        /// <summary>
        /// Read from the cart on every access and not cached, so it reflects the latest cart state
        /// after each raise below.
        /// </summary>
        public IList<WpSmFeeMethod> ShippingLines => Cart.GetCartShippingLines(CartName);

        public IList<WpSmFeeMethod> InsuranceLines => Cart.GetInsuranceLines(CartName);

        /// <summary>
        /// Delivery uses the cart's shipping address, or the selected customer's billing address
        /// when the cart has none. Either can be null. Any other option is written as SelfPickUp
        /// with no address. Both line lists are raised afterwards because the cart update may have
        /// changed them.
        /// </summary>
        private void UpdateShippingMethodOptionToCart()
        {
            if (SelectedShippingMethodOption == ShippingMethodOption.Delivery)
            {
                var address = Cart.GetCartShippingAddress(CartName) ?? Session?.SelectedCustomer?.BillingAddress;
                Cart.UpdateAllShippingAndInsuranceRelatedDetails(CartName, address,
                    ShippingMethodOption.Delivery, ShippingLines, InsuranceLines);
            }
            else
            {
                Cart.UpdateAllShippingAndInsuranceRelatedDetails(CartName, null,
                    ShippingMethodOption.SelfPickUp, ShippingLines, InsuranceLines);
            }

            RaisePropertyChanged(() => ShippingLines);
            RaisePropertyChanged(() => InsuranceLines);
        }

        /// <summary>
        /// Rebuilds the progress bar from the cart's stored method, address and total. Each
        /// fee-service lookup depends on the one before it and yields null when that one is null.
        /// This leaves two nullable flags: whether the minimum order is exceeded and whether the
        /// free-shipping threshold is exceeded. Those flags pick the text and status.
        /// </summary>
        private void UpdateShippingMethodProgressUi()
        {
            try
            {
                // Also pulls the cart's method into the selection, overwriting any selection not
                // yet pushed to the cart.
                var shippingMethodOption = Cart.GetCartShippingMethod(CartName);
                SelectedShippingMethodOption = shippingMethodOption;
                var address = Cart.GetCartShippingAddress(CartName);
                // With no shipping address, only the text is reset. Percentage, visibility and
                // status keep their previous values.
                if (address == null)
                {
                    ProgressDescriptionText = AppResource.DeliveryDefaultProgressText;
                    return;
                }

                if (shippingMethodOption == ShippingMethodOption.Delivery)
                {
                    var cartItemSubTotal = Cart.GetCartTotal(CartName);
                    // The first shipping line whose MethodId is not "table_rate", or null when
                    // there is none. It is only passed on to GetMinAmountForOrder.
                    var flatRateShippingMethod =
                        Cart.GetCartShippingLines(CartName)?.FirstOrDefault(m => m.MethodId != "table_rate");

                    var shippingMethodZones = Shipping.GetSortedEnabledZones(FeeLinesType.Shipping);
                    var possibleShippingMethods = shippingMethodZones != null
                        ? Shipping.GetPossibleShippingMethods(shippingMethodZones, address)
                        : null;

                    var freeShippingMethodMinimumAmount = possibleShippingMethods != null
                        ? Shipping.GetFreeShippingMethodMinimumAmount(possibleShippingMethods)
                        : (decimal?)null;
                    var flatRateShippingMethodMinimumAmount = possibleShippingMethods != null
                        ? Shipping.GetFirstFlatRateShippingMethodMinimumAmount(possibleShippingMethods)
                        : (decimal?)null;

                    // Three states: null when there is no free-shipping threshold, otherwise true
                    // only when the total is strictly above it. A threshold of 100 with a total of
                    // exactly 100 gives false.
                    var shouldShowFreeShippingStatus = freeShippingMethodMinimumAmount.HasValue
                        ? cartItemSubTotal > freeShippingMethodMinimumAmount.Value
                        : (bool?)null;
                    // Same three-state rule against the first flat-rate method's minimum amount.
                    var shouldShowMinimumOrderStatus = flatRateShippingMethodMinimumAmount.HasValue
                        ? cartItemSubTotal > flatRateShippingMethodMinimumAmount.Value
                        : (bool?)null;

                    var minAmountForOrder = possibleShippingMethods != null
                        ? Shipping.GetMinAmountForOrder(possibleShippingMethods, flatRateShippingMethod, address, shippingMethodOption, shouldShowMinimumOrderStatus)
                        : (decimal?)null;

                    // Stays at -1 when no minimum order amount is known.
                    var invalidProgressPercentage = decimal.MinusOne;
                    if (minAmountForOrder != null)
                    {
                        if (cartItemSubTotal >= minAmountForOrder && minAmountForOrder != null)
                        {
                            invalidProgressPercentage = new decimal(100);
                        }
                        else
                        {
                            // The divisor is at least 1. A total of 45 against a minimum of 150
                            // gives 45 / 150 * 100 = 30. A total of 0.2 against a minimum of 0.5
                            // gives 0.2 / 1 * 100 = 20.
                            invalidProgressPercentage = cartItemSubTotal / Math.Max(minAmountForOrder.Value, decimal.One) * new decimal(100);
                        }
                    }

                    ProgressPercentage = invalidProgressPercentage;
                    IsProgressVisible = shouldShowMinimumOrderStatus.HasValue || shouldShowFreeShippingStatus.HasValue;

                    // With both flags known, the minimum flag picks the text and the free-shipping
                    // flag picks the status. With one flag known, that flag picks the status. With
                    // neither, only the default text is set and the status stays as it was.
                    if (shouldShowMinimumOrderStatus.HasValue)
                    {
                        if (shouldShowFreeShippingStatus.HasValue)
                        {
                            // If the minimum is exceeded but the free-shipping threshold is not,
                            // this shows the free-shipping text with status High.
                            ProgressDescriptionText = shouldShowMinimumOrderStatus == true
                                ? string.Format(AppResource.DeliveryFreeShippingProgressText, minAmountForOrder)
                                : string.Format(AppResource.DeliveryMinimumOrderProgressText, minAmountForOrder);

                            ProgressStatus = shouldShowFreeShippingStatus.Value
                                ? CartProgressStatus.Success
                                : CartProgressStatus.High;
                        }
                        else
                        {
                            ProgressDescriptionText = string.Format(AppResource.DeliveryMinimumOrderProgressText,
                                minAmountForOrder);
                            ProgressStatus = shouldShowMinimumOrderStatus.Value
                                ? CartProgressStatus.Success
                                : CartProgressStatus.High;
                        }
                    }
                    else if (shouldShowFreeShippingStatus.HasValue)
                    {
                        // The amount shown is minAmountForOrder, the same value used for the
                        // percentage, not the free-shipping threshold.
                        ProgressDescriptionText = string.Format(AppResource.DeliveryFreeShippingProgressText,
                            minAmountForOrder);
                        ProgressStatus = shouldShowFreeShippingStatus.Value
                            ? CartProgressStatus.Success
                            : CartProgressStatus.High;
                    }
                    else
                    {
                        ProgressDescriptionText = AppResource.DeliveryDefaultProgressText;
                    }
                }
                else
                {
                    // Self pick-up zeroes and hides the bar but leaves ProgressStatus unchanged.
                    ProgressDescriptionText = AppResource.SelfPickupOrderProgressText;
                    ProgressPercentage = decimal.Zero;
                    IsProgressVisible = false;
                }
            }
            catch (Exception e)
            {
                // Errors are only written to the console. Properties set before the throw keep
                // their new values.
                Console.WriteLine(DebugUtils.GetExceptionMessage(e));
            }
        }

        /// <summary>
        /// Delivery is always offered. SelfPickUp is offered only when Shipping.IsPickupAllowed is
        /// true. Humanize turns each enum name into words, which are then uppercased. Cancel leaves
        /// everything unchanged.
        /// </summary>
        private void SelectShippingMethodOption()
        {
            var actionSheetConfig = new ActionSheetConfig();
            actionSheetConfig.SetTitle(AppResource.ChooseShippingMethod);
            actionSheetConfig.Add(ShippingMethodOption.Delivery.Humanize().ToUpper(), () =>
            {
                UpdateShippingMethodOption(ShippingMethodOption.Delivery);
            });

            if (Shipping.IsPickupAllowed())
            {
                actionSheetConfig.Add(ShippingMethodOption.SelfPickUp.Humanize().ToUpper(), () =>
                {
                    UpdateShippingMethodOption(ShippingMethodOption.SelfPickUp);
                });
            }

            actionSheetConfig.SetCancel(AppResource.Cancel);
            Dialog.ActionSheet(actionSheetConfig);
        }

        /// <summary>
        /// The option is pushed to the cart before the refresh because
        /// UpdateShippingMethodProgressUi reads the method back from the cart. Refreshing first
        /// would restore the old option.
        /// </summary>
        private void UpdateShippingMethodOption(ShippingMethodOption shippingMethodOption)
        {
            SelectedShippingMethodOption = shippingMethodOption;
            UpdateShippingMethodOptionToCart();
            UpdateShippingMethodProgressUi();
        }
        #endregion

        #region Always make sure to have these features at top of the class

        /// <summary>
        /// Creates a new command on every read. Its parameter is the wholesale details view model
        /// shown in the popup.
        /// </summary>
        public ICommand AddWholesaleProductToCartCommand =>
            new Command<WholesaleProductDetailsItemViewModel>(AddWholesaleProductToCart);

        /// <summary>
        /// Replaced with a fresh instance each time ShowWholesaleProductDetails opens the popup.
        /// </summary>
        public WholesaleProductDetailsItemViewModel WholesaleProductDetailsItemViewModel
        {
            get => wholesaleProductDetailsItemViewModel;
            set
            {
                if (Equals(wholesaleProductDetailsItemViewModel, value))
                {
                    return;
                }

                wholesaleProductDetailsItemViewModel = value;
                RaisePropertyChanged(() => WholesaleProductDetailsItemViewModel);
            }
        }

        /// <summary>
        /// Validates every line item before the CanAddToCart check, so invalid quantities
        /// are reported even on an item that cannot be added yet. Any error ends the whole add, so
        /// nothing from the batch reaches the cart.
        /// </summary>
        public void AddWholesaleProductToCart(WholesaleProductDetailsItemViewModel item)
        {
            RunInBackground(() =>
            {
                // One quantity meta per wholesale line, zero quantities included, so the
                // validation covers every line.
                var metas =
                    item.LineItems.Select(x => x.ConvertToProductQuantityMeta()).ToList();

                var invalidMetas = ProductIntegrity.GetInvalidProductQuantityMetas(metas);

                if (invalidMetas.Any())
                {
                    var message = ProductIntegrity.GetErrorTextForInvalidItems(invalidMetas);
                    // The alert runs on the foreground without being awaited, so the background
                    // work returns straight away.
                    RunInForeground(async () =>
                    {
                        await Dialog.AlertAsync(message);
                    });
                    return;
                }

                if (!item.CanAddToCart)
                {
                    return;
                }

                item.IsAddToCartInProgress = true;

                var cartItems = new List<CartLineItem>();

                // Builds from LineItems, the same lines checked above, and skips zero
                // quantities. The per-line message is sent before the cart is updated, so its
                // handlers see the cart without this batch.
                foreach (var lineItem in item.LineItems)
                {
                    if (lineItem.Quantity == decimal.Zero)
                    {
                        continue;
                    }

                    var cartItem = item.ToCartLineItem(lineItem);
                    cartItems.Add(cartItem);
                    MessagingCenter.Send<object, CartLineItem>(this, "ItemAddedToCart", cartItem);
                }

                // The whole batch goes into the cart in one call. The explicit refresh that
                // follows therefore sees the batch, unlike the per-line message handlers above.
                Cart.AddToCart(cartItems, CartName);
                UpdateShippingMethodProgressUi();
                UpdateShippingMethodOptionToCart();
                UpdateDisplayCartInformation();
                // The popup closes only on this path. Validation errors and a false CanAddToCart
                // leave it open.
                IsPopupVisible = false;
            }, false, true);
        }

        /// <summary>
        /// Builds a new details view model from the product, branch, currency symbol, price
        /// visibility and cart name, then shows it in the bottom popup. Adding from there goes
        /// through AddWholesaleProductToCart.
        /// </summary>
        private void ShowWholesaleProductDetails(WpProduct product)
        {
            CurrentBottomPopup = PopupType.WholesaleProductDetails;
            WholesaleProductDetailsItemViewModel = new WholesaleProductDetailsItemViewModel(product, GetBranchId(),
                CurrencySymbol, CanViewPrice, CartName);

            IsPopupVisible = true;
            CurrentBottomPopup = PopupType.WholesaleProductDetails;
        }

        /// <summary>
        /// After the base handling, the page-specific data is refetched for the new user in the
        /// background. On the must-sell page, trade agreements are fetched and cached before the
        /// must-sell products. Shipping progress is recomputed at the end on every page.
        /// </summary>
        protected override void OnSelectedUserChanged(object sender, WpUser newUser)
        {
            base.OnSelectedUserChanged(sender, newUser);

            RunInBackground(async () =>
            {
                if (IsFrequentlyPurchasedProductPage)
                {
                    await FetchFrequentlyPurchasedProductsAsync();
                }

                if (IsMustSellPage)
                {
                    await PersonalizedCatalogRepository.FetchAndCacheProductTradeAgreementsAsync(CurrentSupplier, true);
                    await ProductRepository.FetchAndCacheMustSellProductsAsync(CurrentSupplier, newUser);
                }

                UpdateShippingMethodProgressUi();
            });
        }

        /// <summary>
        /// Public entry point that forwards to the protected AddToCart override.
        /// </summary>
        public void AddItemToCart(IBoCatalogItemViewModel item)
        {
            AddToCart(item);
        }

        protected override void AddToCart(IBoCatalogItemViewModel item)
        {
            // IsAddToCartBusy is set at the start, and every exit below clears it again, including
            // each early return.
            RunInBackground(async () =>
            {
                IsAddToCartBusy = true;
                if (item is CatalogProductItemViewModel catalogItem2 && !catalogItem2.CanAddToCart)
                {
                    IsAddToCartBusy = false;
                    return;
                }
                // Wholesale products are not added here. They open the details popup, and the add
                // happens from there.
                if (item is CatalogWholesaleProductItemViewModel wholesaleItem)
                {
                    ShowWholesaleProductDetails(wholesaleItem.Product);
                    IsAddToCartBusy = false;
                    return;
                }

                // From here the item must be a CatalogProductItemViewModel, because itemVm is
                // dereferenced without a check.
                var itemVm = item as CatalogProductItemViewModel;
                var quantityToAdd = itemVm.Quantity;
                var catalogVariableItem = item as CatalogVariableProductItemViewModel;

                if (catalogVariableItem != null)
                {
                    var settings = Settings.CloudSettings;
                    // All five conditions must hold to block the add: licensing enabled, expiry
                    // shown, expired, a selected user present and licence blocked. Whether the
                    // user renews or closes, nothing is added.
                    if (settings.Product.EnableProductLicense && catalogVariableItem.IsProductLicenseExpiryDateVisible && catalogVariableItem.IsProductLicenseExpired && catalogVariableItem.SelectedUser != null && catalogVariableItem.IsProductLicenseBlocked)
                    {
                        var confirmed = await Dialog.ConfirmAsync(AppResource.UnableToAddThisProductIntoCart, AppResource.ProductLicenseExpired, AppResource.Renew, AppResource.Close);
                        if (confirmed)
                        {
                            var parameter = new ProductLicenseParameter
                            {
                                IsEditMode = true,
                                SelectedUser = catalogVariableItem.SelectedUser,
                                ProductLicense = catalogVariableItem.SelectedProductLicense
                            };

                            await Navigation.Navigate<ProductLicenseViewModel, ProductLicenseParameter, ProductLicenseModel>(parameter);
                        }

                        IsAddToCartBusy = false;
                        return;
                    }

                    // The FOC quantity is counted only in the quantity that is validated. The cart
                    // lines themselves come from ToCartItem below.
                    if (catalogVariableItem.IsFocVisible)
                    {
                        if (catalogVariableItem.FocSelectedVisibleAttributeOption ==
                            itemVm.SelectedVisibleAttributeOption)
                        {
                            quantityToAdd += catalogVariableItem.FocQuantity;
                        }
                        else
                        {
                            var selectedVariation = ProductIntegrity.GetSelectedVariation(
                                catalogVariableItem.Product, catalogVariableItem.VisibleAttributeOptionName,
                                catalogVariableItem.FocSelectedVisibleAttributeOption);

                            // Converts the FOC quantity into the selected unit. With FocQuantity
                            // 6, the selected variation's rate 12 and the FOC variation's rate 1,
                            // this gives 6 / 12 * 1 = 0.5.
                            quantityToAdd += catalogVariableItem.FocQuantity / itemVm.SelectedVariation.ConversionRate * selectedVariation.ConversionRate;
                        }
                    }
                }

                var metas = ProductIntegrity.GetProductQuantityMetas(itemVm.Product, quantityToAdd,
                    itemVm.SelectedVariation, GetBranchId());

                // The && is evaluated before ?:, so the override applies only when both hold: an
                // "Invoice" cart and a van sales rep. Otherwise null is passed.
                var allowBackorders = Cart.GetCartDocumentType(CartName) == "Invoice" &&
                                      Session.CurrentUser.IsVanSalesRep
                    ? Settings.CloudSettings.SettingsCatalog.VanSalesBackordersAllowedOverwrite
                    : (bool?)null;

                var invalidMetas =
                    ProductIntegrity.GetInvalidProductQuantityMetas(metas, allowBackorders);

                if (invalidMetas.Any())
                {
                    var message = ProductIntegrity.GetErrorTextForInvalidItems(invalidMetas);

                    RunInForeground(async () =>
                    {
                        await Dialog.AlertAsync(message);
                    });

                    IsAddToCartBusy = false;
                    return;
                }

                // Variable, bundle and composite items each stop with a "not enough stock" alert
                // when their stock view model refuses the add.
                if (item is CatalogVariableProductItemViewModel variableItem &&
                    !variableItem.ProductStockQuantityItemViewModel.CanAddToCart)
                {
                    var errorMessage = $"{AppResource.NotEnoughStocksFor} {variableItem.Product.Name}.";
                    RunInForeground(async () =>
                    {
                        await Dialog.AlertAsync(errorMessage);
                    });
                    IsAddToCartBusy = false;
                    return;
                }

                if (item is CatalogBundleProductItemViewModel bundleItem &&
                    !bundleItem.ProductStockQuantityItemViewModel.CanAddToCart)
                {
                    var errorMessage = $"{AppResource.NotEnoughStocksFor} {bundleItem.Product.Name}.";
                    RunInForeground(async () =>
                    {
                        await Dialog.AlertAsync(errorMessage);
                    });
                    IsAddToCartBusy = false;
                    return;
                }

                if (item is CatalogCompositeProductItemViewModel compositeItem &&
                    !compositeItem.ProductStockQuantityItemViewModel.CanAddToCart)
                {
                    var errorMessage = $"{AppResource.NotEnoughStocksFor} {compositeItem.Product.Name}.";
                    RunInForeground(async () =>
                    {
                        await Dialog.AlertAsync(errorMessage);
                    });
                    IsAddToCartBusy = false;
                    return;
                }

                // Composite items that pass the stock check are never added directly; they go
                // through SelectItem instead.
                if (item is CatalogCompositeProductItemViewModel)
                {
                    IsAddToCartBusy = false;
                    SelectItem(item);
                    return;
                }

                // For bundles, the purchase limit is checked only when the product has limits. The
                // quantity is zeroed after the cart line is built but before it is added, and the
                // message is sent after the add.
                if (item is CatalogBundleProductItemViewModel catalogBundleProductItemViewModel)
                {
                    if (catalogBundleProductItemViewModel.Product.HasPurchaseLimits)
                    {
                        var itemPurchaseStatus = await CheckAndHandleItemPurchaseStatusAsync(itemVm);
                        if (itemPurchaseStatus == LineItemStatus.AddToCartCancelled)
                        {
                            IsAddToCartBusy = false;
                            return;
                        }
                    }

                    var catalogVariableItem2 = itemVm.ToCartItem();
                    itemVm.Quantity = decimal.Zero;
                    Cart.AddToCart(catalogVariableItem2, CartName);
                    UpdateDisplayCartInformation();
                    MessagingCenter.Send<object, CartLineItem>(this, "ItemAddedToCart", catalogVariableItem2);
                }

                if (item is CatalogVariableProductItemViewModel variableItemVm)
                {
                    if (variableItemVm.Product.HasPurchaseLimits)
                    {
                        var itemPurchaseStatus = await CheckAndHandleItemPurchaseStatusAsync(itemVm);
                        if (itemPurchaseStatus == LineItemStatus.AddToCartCancelled)
                        {
                            IsAddToCartBusy = false;
                            return;
                        }
                    }

                    var cartItem = itemVm.ToCartItem();
                    // The mixed-SKU flag is computed only for a base variation whose item reports
                    // membership of a mixed group. The trade agreement check then decides the
                    // stored value.
                    if (ProductIntegrity.IsVariationBaseVariation(variableItemVm.Product, variableItemVm.SelectedVariation.Id) && variableItemVm.IsPartOfMixedSkuGroup)
                    {
                        cartItem.IsPartOfMixedSkuGroup = GetIsPartOfMixedSkuGroup(variableItemVm);
                    }

                    // The entry fields are cleared before the cart is updated, so the same
                    // quantity cannot be added twice.
                    variableItemVm.Quantity = decimal.Zero;
                    variableItemVm.CanAddToCart = false;
                    Cart.AddToCart(cartItem, CartName);
                    UpdateDisplayCartInformation();
                    MessagingCenter.Send<object, CartLineItem>(this, "ItemAddedToCart", cartItem);

                    // A FOC quantity produces a second cart line from the same item. Its
                    // purchase-limit check runs after the paid line is already in the cart, so
                    // cancelling here keeps that paid line.
                    if (variableItemVm.FocQuantity != decimal.Zero)
                    {
                        if (variableItemVm.Product.HasPurchaseLimits)
                        {
                            var itemPurchaseStatus = await CheckAndHandleItemPurchaseStatusAsync(itemVm);
                            if (itemPurchaseStatus == LineItemStatus.AddToCartCancelled)
                            {
                                IsAddToCartBusy = false;
                                return;
                            }
                        }

                        // itemVm is the same object as variableItemVm, so its Quantity is already
                        // zero here. MakeFreeOfCharge receives the FOC quantity and unit.
                        var focCartItem = itemVm.ToCartItem();
                        CartIntegrity.MakeFreeOfCharge(focCartItem, variableItemVm.FocQuantity, variableItemVm.FocSelectedVisibleAttributeOption);

                        variableItemVm.FocQuantity = decimal.Zero;
                        variableItemVm.CanAddToCart = false;

                        Cart.AddToCart(focCartItem, CartName);
                        UpdateDisplayCartInformation();
                        MessagingCenter.Send<object, CartLineItem>(this, "ItemAddedToCart", focCartItem);
                    }
                }

                IsAddToCartBusy = false;
            });
        }

        /// <summary>
        /// The branch and the trade agreement validation model are computed once for the whole
        /// list, not once per item. Each item gets an empty default unit.
        /// </summary>
        protected override IList<IBoCatalogItemViewModel> ConvertToItemViewModels(IEnumerable<ICatalogItem> catalogItems, WpUser selectedUser)
        {
            var branchId = GetBranchId();
            var tradeAgreementValidationModel = GetTradeAgreementValidationModel();
            return catalogItems.Select(c => ToItemViewModel(c, branchId, selectedUser, "", tradeAgreementValidationModel)).ToList();
        }

        /// <summary>
        /// Products are checked in order: wholesale, then composite, then bundle, and anything else
        /// becomes a variable item. A product flagged both wholesale and bundle therefore becomes a
        /// wholesale item. Non-products are cast to WpCategory, which yields null for any other
        /// type.
        /// </summary>
        public IBoCatalogItemViewModel ToItemViewModel(ICatalogItem catalogItem, int branchId, WpUser selectedUser, string defaultUom = "",
            TradeAgreementValidationModel tradeAgreementValidationModel = null)
        {
            if (catalogItem is WpProduct prod)
            {
                UpdateIsVisibleToRepOnly(prod);
                var isRep = AppConfiguration.IsRep;
                var isWholesale = prod.IsWholesale;
                var isComposite = prod.IsComposite;
                var isBundle = prod.IsBundle;
                if (isWholesale)
                {
                    return new CatalogWholesaleProductItemViewModel(prod, branchId, selectedUser, CanEditPrice, CanViewPriceHistory, CartName, Tax, LineItemPriceExecutor, RewardService, Settings, ProductIntegrity, ProductManager, Session, DatabaseService, tradeAgreementValidationModel);
                }

                if (isComposite)
                {
                    // Composite and bundle items receive CanEditPackageProductPrice in both of
                    // their permission arguments.
                    return new CatalogCompositeProductItemViewModel(prod, branchId, selectedUser, CanEditPackageProductPrice, CanEditPackageProductPrice, Tax, LineItemPriceExecutor, RewardService, Settings, ProductIntegrity, ProductManager, Cart, Session, DatabaseService, tradeAgreementValidationModel, CartName);
                }

                if (isBundle)
                {
                    return new CatalogBundleProductItemViewModel(prod, branchId, selectedUser, CanEditPackageProductPrice, CanEditPackageProductPrice, Tax, LineItemPriceExecutor, RewardService, Settings, ProductIntegrity, ProductManager, Cart, Session, DatabaseService, tradeAgreementValidationModel, CartName);
                }

                return new CatalogVariableProductItemViewModel(prod, branchId, selectedUser, CanEditPrice,
                    CanViewPriceHistory, isRep, CartName, CartIntegrity, Tax, LineItemPriceExecutor, RewardService, Settings, ProductIntegrity, ProductManager, Cart, Session, DatabaseService, tradeAgreementValidationModel, defaultUom);
            }

            return new CatalogCategoryItemViewModel(catalogItem as WpCategory);
        }

        /// <summary>
        /// Keeps user input when items are rebuilt. Every product item keeps its quantity and unit.
        /// Variable items also keep their FOC quantity, and keep their prices only when the old
        /// price was edited.
        /// </summary>
        protected override void PopulateItemWithPreviousValue(IBoCatalogItemViewModel oldItem,
            IBoCatalogItemViewModel newItem)
        {
            var newProdCatItem = newItem as CatalogProductItemViewModel;
            var oldProdCatItem = oldItem as CatalogProductItemViewModel;

            // Nothing is copied unless both items are product items.
            if (newProdCatItem is null || oldProdCatItem is null) { return; }

            newProdCatItem.Quantity = oldProdCatItem.Quantity;
            newProdCatItem.SelectedVisibleAttributeOption = oldProdCatItem.SelectedVisibleAttributeOption;

            if (!(newItem is CatalogVariableProductItemViewModel newVariableItem)) { return; }

            if (!(oldItem is CatalogVariableProductItemViewModel oldVariableItem)) { return; }

            newVariableItem.FocQuantity = oldVariableItem.FocQuantity;
            // An unedited old price is not copied, so the new item keeps its freshly computed
            // price.
            if (!oldVariableItem.IsPriceEdited) { return; }

            newVariableItem.IsPriceEdited = oldVariableItem.IsPriceEdited;
            newVariableItem.ProductUnitPrice = oldVariableItem.ProductUnitPrice;
            newVariableItem.ProductRegularPrice = oldVariableItem.ProductRegularPrice;
        }

        /// <summary>
        /// Callers stop adding only when the result is LineItemStatus.AddToCartCancelled.
        /// </summary>
        private async Task<LineItemStatus> CheckAndHandleItemPurchaseStatusAsync(
            CatalogProductItemViewModel itemViewModel)
        {
            var itemPurchaseStatus = IsTradeAgreementV2Enabled
                ? await CheckAndHandleItemPurchaseStatusV2Async(itemViewModel)
                : await CheckAndHandleItemPurchaseStatusV1Async(itemViewModel);

            return itemPurchaseStatus;
        }

        /// <summary>
        /// The quantity checked against the limit is what similar lines already in this cart count,
        /// in the rule's value mode, plus the currently purchased value the trade agreement
        /// reports. For example, 3 in the cart plus 5 already purchased gives 8. The service
        /// decides the status from that total and the item.
        /// </summary>
        private async Task<LineItemStatus> CheckAndHandleItemPurchaseStatusV1Async(CatalogProductItemViewModel itemViewModel)
        {
            var product = itemViewModel.Product;
            var visibleAttribute = itemViewModel.VisibleAttributeOptionName;
            var visibleAttributeOption = itemViewModel.SelectedVisibleAttributeOption;
            var selectedVariation = ProductIntegrity.GetSelectedVariation(product, visibleAttribute,
                visibleAttributeOption);

            // A missing selected variation is looked up as variation id 0.
            var appliedPurchaseLimitRule = TradeAgreement.GetAppliedPurchaseLimitRule(
                    product,
                    selectedVariation?.Id ?? 0);

            var similarValue = Cart.GetSimilarProductInCartCurrentPurchasedValue(product.Id, visibleAttributeOption,
                CartName, appliedPurchaseLimitRule.PurchaseLimitValueMode) ;
            var currentValue = TradeAgreement.GetCurrentPurchasedValue(product, selectedVariation?.Id ?? 0);

            var totalProductQtyToCheck = similarValue + currentValue;
            var itemPurchaseStatus = await TradeAgreement.CheckAndHandleItemPurchaseStatusAsync(totalProductQtyToCheck, itemViewModel);

            return itemPurchaseStatus;
        }

        /// <summary>
        /// SelectedItem is stored even for non-variable items. The units are marked by exact,
        /// case-sensitive match against the selected option, and a null option is treated as empty.
        /// The popup opens only when an option is already selected; otherwise the collection is
        /// still replaced but nothing is shown.
        /// </summary>
        protected override void SelectAttributeOptionPopup(UomSelectionPopupParameter item)
        {
            SelectedItem = item;
            if (!(item.Item is CatalogVariableProductItemViewModel variableItem)) { return; }

            var uoms = SelectedItem.UomConversionItems;
            foreach (var uom in uoms)
            {
                uom.IsSelected = uom.UnitOfMeasure.Equals(SelectedItem.SelectedAttributeOption ?? "");
            }

            //  always assign to a new instance so popup will refresh
            UomConversionItems = new ObservableCollection<UomConversionItem>();
            UomConversionItems.AddRange(uoms);

            if (string.IsNullOrEmpty(SelectedItem.SelectedAttributeOption)) { return; }

            // Raised again explicitly even when the setters above have already raised, so the
            // popup rebinds before it becomes visible.
            RaisePropertyChanged(() => SelectedItem);
            RaisePropertyChanged(() => UomConversionItems);
            CurrentBottomPopup = PopupType.UomConversionRate;
            IsPopupVisible = true;
        }

        /// <summary>
        /// The popup is hidden first on every call. A secondary selection sets the FOC unit;
        /// otherwise the main unit is set.
        /// </summary>
        protected override void SelectAttributeOption(string attributeOption)
        {
            IsPopupVisible = false;

            if (!(SelectedItem.Item is CatalogVariableProductItemViewModel catalogVariableProductItem))
            {
                return;
            }

            var item = SelectedItem.Item as CatalogVariableProductItemViewModel;

            if (SelectedItem.IsSecondaryUomSelection)
            {
                item.FocSelectedVisibleAttributeOption = attributeOption;
            }
            else
            {
                item.SelectedVisibleAttributeOption = attributeOption;
            }
        }

        /// <summary>
        /// Chooses the V1 or V2 rule by the same setting used for purchase limits.
        /// </summary>
        private bool GetIsPartOfMixedSkuGroup(CatalogProductItemViewModel catalogProductItemViewModel)
        {
            var isMixedSkuGroup = IsTradeAgreementV2Enabled
                ? GetIsPartOfMixedSkuGroupV2(catalogProductItemViewModel)
                : GetIsPartOfMixedSkuGroupV1(catalogProductItemViewModel);

            return isMixedSkuGroup;
        }

        /// <summary>
        /// True only for a variable item that has a mixed-group pricing targeting either the
        /// selected variation's id or one of the product's tag ids. With no tags, only an id match
        /// counts. Other item kinds give false.
        /// </summary>
        private bool GetIsPartOfMixedSkuGroupV1(CatalogProductItemViewModel catalogProductItemViewModel)
        {
            var isMixedSkuGroup = false;
            if (catalogProductItemViewModel is CatalogVariableProductItemViewModel catalogVariableProductItem)
            {
                var productTags = (catalogVariableProductItem.Product?.Tags?.Select(i => i.Id))?.ToList() ??
                                  new List<int>();
                isMixedSkuGroup =
                    catalogVariableProductItem.Product.TradeAgreementPricings.Any(i =>
                        (i.ProductId == catalogVariableProductItem.SelectedVariation.Id ||
                        (i.GroupTagId.HasValue && productTags.Contains(i.GroupTagId.Value))) && i.IsMixedGroup);
            }

            return isMixedSkuGroup;
        }

        /// <summary>
        /// False when any step of the settings chain is null.
        /// </summary>
        public bool IsTradeAgreementV2Enabled => Settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled ?? false;

        /// <summary>
        /// Returns true at the first trade agreement item that matches both the product validation
        /// type and one of the pricing or mixed-group data types. An empty list, or a non-variable
        /// item, gives false.
        /// </summary>
        private bool GetIsPartOfMixedSkuGroupV2(CatalogProductItemViewModel catalogProductItemViewModel)
        {
            if (catalogProductItemViewModel is CatalogVariableProductItemViewModel)
            {
                var tradeAgreementDependentModel = TradeAgreementV2.ToTradeAgreementDependentVariableModel(catalogProductItemViewModel);
                var tradeAgreementItems = tradeAgreementDependentModel.Product.TradeAgreementItems;

                // Note: Trace path from catalog view
                var relevantValidationTypes = new List<TradeAgreementValidationType>
                {
                    TradeAgreementValidationType.Product
                };

                var relevantDataTypes = new List<TradeAgreementDataType>
                {
                    TradeAgreementDataType.Pricing,
                    TradeAgreementDataType.MixedGroup
                };

                foreach (var tradeAgreementItem in tradeAgreementItems)
                {
                    var isMatched =
                        TradeAgreementV2.IsTradeAgreementValidationMatched(relevantValidationTypes, tradeAgreementDependentModel, tradeAgreementItem, true) &&
                        TradeAgreementV2.IsTradeAgreementDataTypeMatched(relevantDataTypes, tradeAgreementItem, true);

                    if (isMatched)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same total as V1, but the limit mode and the current purchased value come from the V2
        /// purchase-limit item for the selected variation.
        /// </summary>
        private async Task<LineItemStatus> CheckAndHandleItemPurchaseStatusV2Async(
            CatalogProductItemViewModel itemViewModel)
        {
            var product = itemViewModel.Product;
            var visibleAttributeName = itemViewModel.VisibleAttributeOptionName;
            var visibleAttributeOption = itemViewModel.SelectedVisibleAttributeOption;

            var tradeAgreementDependentModel = TradeAgreementV2.ToTradeAgreementDependentVariableModel(itemViewModel);
            var selectedVariation = ProductIntegrity.GetSelectedVariation(
                product,
                visibleAttributeName,
                visibleAttributeOption);

            // Set before the model goes to the lookups below, so they see the variation chosen by
            // the item's visible attribute option.
            tradeAgreementDependentModel.Variation = selectedVariation;
            var purchaseLimitModel = TradeAgreementV2.GetProductTradeAgreementPurchaseLimitItem(tradeAgreementDependentModel);

            var purchaseLimitMode = purchaseLimitModel.TradeAgreementData.PurchaseLimitMode;
            var similarValue = Cart.GetSimilarProductInCartCurrentPurchasedValue(product.Id, visibleAttributeOption, CartName, purchaseLimitMode);
            var currentValue = TradeAgreementV2.GetCurrentPurchaseLimitValue(tradeAgreementDependentModel);

            var totalProductQtyToCheck = similarValue + currentValue;
            var itemPurchaseStatus = await TradeAgreementV2.CheckAndHandleItemPurchaseStatusAsync(totalProductQtyToCheck, itemViewModel);

            return itemPurchaseStatus;
        }
        #endregion
    }
}
