/*
 * Drives the cart screen for one named cart: it reads line items from the cart service under
 * CartName, wraps each in an item view model chosen by the line's type, and keeps price,
 * validation and customer state in bindable properties. Edits made on the item details page come
 * back as a CartLineItemUpdate, which is written to the cart service first and then swapped into
 * Items. Before proceeding, confirming or saving a draft, checkout add-ons are pushed to the
 * add-on service and the order built from memory is validated. Validation messages are published
 * on the UI thread. Customer state is shared through Session's selected customer and
 * MessagingCenter messages. Initialize sets the cart's modes and ends by subscribing to messages,
 * which UnsubscribeFromEvents removes again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.ProductPriceHistory;
using Alvevo.Arclight.Base.Core.Services.Validators;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Xamarin.Forms;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.SharedLibrary;
using Alvevo.SharedLibrary.ExtensionMethods;
using Force.DeepCloner;
using MoreLinq;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Humanizer;
using Stormlion.PhotoBrowser;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks.Results;
using ViewState = global::Alvevo.Arclight.Base.Core.Enums.ViewState;
using DeliveryAddressItemViewModel = global::Alvevo.Arclight.Base.Core.ItemViewModels.CartItemViewModels.DeliveryAddressItemViewModel;
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using ReactiveUI;
using System.Collections;
using System.Linq.Expressions;
using System.Reactive.Linq;
using Xamarin.Forms.Internals;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Subjects;
using FFImageLoading;
using MvvmCross;
using MvvmCross.Navigation;
using Syncfusion.SfChart.XForms;
using ESCPOS_NET;
using ESCPOS_NET.Emitters;
using Polly;
using PhoneNumbers;
using Newtonsoft.Json;
using PhoneNumber = PhoneNumbers.PhoneNumber;
using LiteDB;
using Plugin.BLE.Abstractions;
using Syncfusion.XForms.Buttons;
using Alvevo.Arclight.Base.Core.Constants;
using Application = Xamarin.Forms.Application;
using Analytics = Microsoft.AppCenter.Analytics.Analytics;
using Alvevo.SharedLibrary.Services;
using Alvevo.SharedLibrary.Utils;
using Refit;
using System.ComponentModel;
using System.Net.Http;
using ESCPOS_NET.Utilities;
using DynamicData.Kernel;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class CartViewModel : BasePriceViewModel<CartParameter>, IAddToCartContainer, IPriceEditorConsumer
    {
        /// <summary>
        /// Backing flag for IsBusy; the getter ignores it in direct B2C, so the stored value and
        /// the reported value can differ.
        /// </summary>
        private bool _isBusy;
        private PopupType _currentBottomPopup;
        private ViewState _viewState;
        private bool _hasViewAppeared;
        private string _sortingMethod;
        private bool _isRebuildRequired;
        private bool _isSalesReturnMode;
        private bool _isSalesReturnDocumentBindingMode;
        private SalesReturnValidationMode _salesReturnValidationMode;
        private bool _isPriceAvailableSalesReturn;
        private readonly ICouponService _coupon;
        private readonly ICartService _cart;
        private readonly IProductRepository _productRepository;
        private readonly IProductIntegrityService _productIntegrity;
        private readonly ITransactionValidationService _validation;
        private readonly IPaymentMethodFactory _paymentMethodFactory;
        private readonly IAutoAddItemsToCartService _autoAddItemsToCart;
        private readonly ILineItemPriceExecutor _lineItemPriceExecutor;
        private readonly IFetchService _fetch;
        private readonly IOrderRepository _orderRepository;
        private readonly ITransactionManager _transaction;
        private readonly IPhotoService _photo;
        private readonly IFeeService _feeService;
        private readonly IShippingInsuranceFeeExecutor _feeExecutor;
        private readonly IRewardService _reward;
        private readonly IOrderIntegrityService _orderIntegrity;
        private readonly ITradeAgreementService _tradeAgreement;
        private readonly ITermsConditionsService _termConditionsService;
        private readonly ICheckoutAddonService _checkoutAddonService;
        private readonly IWorkflowService _workflowService;
        private readonly IUserRepository _userRepository;
        private readonly IPersonalizedCatalogRepository _personalizedCatalogRepository;
        /// <summary>
        /// Cache of the cart's line items filled by GetCartItems; the same list instance is cleared
        /// and refilled rather than replaced, so callers holding it see the reload.
        /// </summary>
        private readonly List<CartLineItem> _cartItems = new List<CartLineItem>();

        private string _updateLock = "lock";
        private const string InvalidOrderKey = "Invalid order";
        private const string SignatureCustomFieldKey = "Signature";
        private readonly ICooldownService _cooldown;
        private readonly IBranchRepository _branchRepository;
        private readonly IBarcodeScannerService _barcodeScanner;
        private readonly ITaxService _tax;
        private readonly IProductPriceHistoryService _productPriceHistoryService;
        private readonly ILineItemDiscountService _lineItemDiscountService;
        private readonly ITradeAgreementV2Service _tradeAgreementV2;
        private readonly IPaymentService _paymentService;
        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        private IList<ProductLicenseTypeModel> _productLicenseTypes = new List<ProductLicenseTypeModel>();
        /// <summary>
        /// Created eagerly with a default instance; the bindable IncotermSelectionBarViewModel
        /// property below is backed by a separate field.
        /// </summary>
        private IncotermSelectionBarViewModel _incotermSelectionBarViewModel = new IncotermSelectionBarViewModel();

        /// <summary>
        /// Stores every injected service; besides the assignments, the only side effect is the flag
        /// set on the cart service.
        /// </summary>
        public CartViewModel(ICouponService coupon, ICartService cart, IProductRepository productRepository,
            IProductIntegrityService productIntegrity, ITransactionValidationService validation,
            IPaymentMethodFactory paymentMethodFactory, IAutoAddItemsToCartService autoAddItemsToCart,
            ILineItemPriceExecutor lineItemPriceExecutor, IFetchService fetch, IOrderRepository orderRepository,
            ITransactionManager transaction, IPhotoService photo, IFeeService shipping,
            IShippingInsuranceFeeExecutor feeExecutor, IRewardService reward, IOrderIntegrityService orderIntegrity,
            ITradeAgreementService tradeAgreement, ITermsConditionsService termConditionsService,
            ICheckoutAddonService checkoutAddonService, IWorkflowService workflowService,
            IUserRepository userRepository, IPersonalizedCatalogRepository personalizedCatalogRepository,
            ICooldownService cooldown, IBranchRepository branchRepository, IBarcodeScannerService barcodeScanner,
            ITaxService tax, IProductPriceHistoryService productPriceHistoryService,
            ILineItemDiscountService lineItemDiscountService, ITradeAgreementV2Service tradeAgreementV2,
            IPaymentService paymentService)
        {
            _coupon = coupon;
            _cart = cart;
            _productRepository = productRepository;
            _productIntegrity = productIntegrity;
            _validation = validation;
            _paymentMethodFactory = paymentMethodFactory;
            _autoAddItemsToCart = autoAddItemsToCart;
            _lineItemPriceExecutor = lineItemPriceExecutor;
            _fetch = fetch;
            _orderRepository = orderRepository;
            _transaction = transaction;
            _photo = photo;
            _feeService = shipping;
            _feeExecutor = feeExecutor;
            _reward = reward;
            _orderIntegrity = orderIntegrity;
            _tradeAgreement = tradeAgreement;
            _termConditionsService = termConditionsService;
            _checkoutAddonService = checkoutAddonService;
            _workflowService = workflowService;
            _userRepository = userRepository;
            _personalizedCatalogRepository = personalizedCatalogRepository;
            // The flag is set on the injected cart service object itself, not on this view model,
            // and is set once here at construction.
            _cart.ShouldPreventSavingCartToDatabase = true;
            _cooldown = cooldown;
            _branchRepository = branchRepository;
            _barcodeScanner = barcodeScanner;
            _tax = tax;
            _productPriceHistoryService = productPriceHistoryService;
            _lineItemDiscountService = lineItemDiscountService;
            _tradeAgreementV2 = tradeAgreementV2;
            _paymentService = paymentService;
        }

        /// <summary>
        /// Both cart-name checks here compare case-insensitively, unlike the plain == checks on
        /// CartName further down.
        /// </summary>
        public bool IsDocumentTransferAvailable => CartName.Equals("DocumentTransfer", StringComparison.OrdinalIgnoreCase);
        public bool IsConsumerSalesOrderCart => CartName.Equals("ConsumerSalesOrderCart", StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// In a document transfer cart the customer stored on the cart takes priority, falling back
        /// to the session's current user when the cart has none; every other cart uses the session
        /// user directly.
        /// </summary>
        private WpUser CurrentUser => IsDocumentTransferAvailable ? _cart.GetCartCustomer(CartName) ?? Session.CurrentUser : Session.CurrentUser;
        public bool CanSelectCustomer => !IsDirectB2C && !IsDirect;
        /// <summary>
        /// In edit mode the title reads like "Edit Order #123", using the editing order id from the
        /// parameter.
        /// </summary>
        public override string Title => IsEditMode ? $"{AppResource.EditOrder} #{InitialParameter?.EditingOrderId}" : AppResource.Cart;
        /// <summary>
        /// Falls back to "MainCart" when there is no parameter or its CartName is null, so every
        /// cart service call below is keyed by a non-null name.
        /// </summary>
        public string CartName => InitialParameter?.CartName ?? "MainCart";
        public string CartDocumentType => _cart.GetCartDocumentType(CartName);

        /// <summary>
        /// Reports false whenever IsDirectB2C is true, whatever value was last stored.
        /// </summary>
        public bool IsBusy
        {
            get => !IsDirectB2C && _isBusy;

            // Each real change re-raises the clear, draft, proceed and selection commands and
            // flags so bound controls query them again; setting the same value does nothing.
            set
            {
                if (_isBusy == value)
                    return;

                _isBusy = value;
                RaisePropertyChanged(() => CanClearCart);
                RaisePropertyChanged(() => CanSaveAsDraft);                
                RaisePropertyChanged(() => SaveAsDraftCommand);
                RaisePropertyChanged(() => CanProceed);                
                RaisePropertyChanged(() => SelectDeliveryAddressCommand);
                RaisePropertyChanged(() => ApplyCouponCodeCommand);
                RaisePropertyChanged(() => SelectPaymentMethodCommand);
                RaisePropertyChanged(() => AddPaymentMethodCommand);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Changing the popup re-raises the four toggle-edit commands so their enabled state is
        /// re-read by the view.
        /// </summary>
        public PopupType CurrentBottomPopup
        {
            get => _currentBottomPopup;

            set
            {
                if (_currentBottomPopup == value)
                    return;

                _currentBottomPopup = value;
                RaisePropertyChanged(() => ToggleEditUnitInSalesReturnMainViewCommand);
                RaisePropertyChanged(() => ToggleEditRemarkInSalesReturnMainViewCommand);
                RaisePropertyChanged(() => ToggleEditCartItemMainViewCommand);
                RaisePropertyChanged(() => ToggleEditRemarkInCartItemMainViewCommand);
                RaisePropertyChanged();
            }
        }

        public ViewState ViewState
        {
            get => _viewState;

            set
            {
                if (_viewState == value)
                    return;

                _viewState = value;
                RaisePropertyChanged();
            }
        }

        public bool HasViewAppeared
        {
            get => _hasViewAppeared;

            set
            {
                if (_hasViewAppeared == value)
                    return;

                _hasViewAppeared = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Compared ordinally, so a change in letter case alone still counts as a new sorting
        /// method.
        /// </summary>
        private string SortingMethod
        {
            get => _sortingMethod;

            set
            {
                if (string.Equals(_sortingMethod, value, StringComparison.Ordinal))
                    return;

                _sortingMethod = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A new Command is built on every read of the property.
        /// </summary>
        public ICommand DismissPopupCommand => new Command(DismissPopup);

        private void DismissPopup() => IsPopupVisible = false;

        public bool IsEditMode => InitialParameter?.Mode == Mode.Edit;
        /// <summary>
        /// Virtual, so a derived cart can redefine redeem mode; here it needs the "RewardsCart"
        /// name and excludes minimum stock holding carts.
        /// </summary>
        public virtual bool IsRedeemMode => !IsMinimumStockHoldingCart && InitialParameter?.CartName == "RewardsCart";
        public bool IsSubmissionMode => InitialParameter?.CartName == "SubmissionCart";
        /// <summary>
        /// Invoice mode needs both price visibility and the "Invoice" document type; normal mode is
        /// what remains when neither redeem nor invoice mode applies.
        /// </summary>
        public bool IsInvoiceCartMode => CanViewPrice && SelectedDocumentType == "Invoice";
        public bool IsNormalCartMode => CanViewPrice && !IsRedeemMode && !IsInvoiceCartMode;

        public bool IsRewardAvailable =>
            CanViewPrice && Settings.CloudSettings.Engagement.EnableLoyalty && !IsRedeemMode;

        public bool ShouldShowSubtotal => CanViewPrice;

        /// <summary>
        /// Redeem information is shown only in redeem mode with prices visible, and never for a
        /// goods received note.
        /// </summary>
        public bool ShouldShowRedeemInfo => CanViewPrice && IsRedeemMode && !IsDocumentTypeGoodsReceivedNote;
        /// <summary>
        /// Points show for redeem information or a submission cart, again excluding goods received
        /// notes.
        /// </summary>
        public bool ShowPoints => (ShouldShowRedeemInfo || IsSubmissionMode) && !IsDocumentTypeGoodsReceivedNote;

        /// <summary>
        /// Only this class can set it; the notification fires only on a real change.
        /// </summary>
        public bool IsRebuildRequired
        {
            get => _isRebuildRequired;
            private set
            {
                if (_isRebuildRequired == value)
                {
                    return;
                }

                _isRebuildRequired = value;
                RaisePropertyChanged(() => IsRebuildRequired);

            }
        }

        /// <summary>
        /// Besides its own notification, every price-dependent property is re-raised, because the
        /// cart mode feeds into which totals and commands the view shows.
        /// </summary>
        public bool IsSalesReturnMode
        {
            get => _isSalesReturnMode;
            set
            {
                if (_isSalesReturnMode == value)
                {
                    return;
                }

                _isSalesReturnMode = value;
                RaisePriceDependentPropertiesChanged();
                RaisePropertyChanged(() => IsSalesReturnMode);
            }
        }

        /// <summary>
        /// Flipping document binding mode re-raises ConfirmCommand so the view re-reads the
        /// command.
        /// </summary>
        public bool IsSalesReturnDocumentBindingMode
        {
            get => _isSalesReturnDocumentBindingMode;
            set
            {
                if (_isSalesReturnDocumentBindingMode == value)
                {
                    return;
                }

                _isSalesReturnDocumentBindingMode = value;
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => IsSalesReturnDocumentBindingMode);
            }
        }

        /// <summary>
        /// Like IsSalesReturnMode, a change re-raises the full price-dependent group before its own
        /// notification.
        /// </summary>
        public SalesReturnValidationMode SalesReturnValidationMode
        {
            get => _salesReturnValidationMode;
            set
            {
                if (_salesReturnValidationMode == value)
                {
                    return;
                }

                _salesReturnValidationMode = value;
                RaisePriceDependentPropertiesChanged();
                RaisePropertyChanged(() => SalesReturnValidationMode);
            }
        }

        /// <summary>
        /// Price availability in sales return affects ConfirmCommand, which is re-raised on each
        /// change.
        /// </summary>
        public bool IsPriceAvailableSalesReturn
        {
            get => _isPriceAvailableSalesReturn;
            set
            {
                if (_isPriceAvailableSalesReturn == value)
                {
                    return;
                }

                _isPriceAvailableSalesReturn = value;
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => IsPriceAvailableSalesReturn);
            }
        }

        /// <summary>
        /// Single list of bindings that depend on the sales return mode or validation mode; a new
        /// property that reads either of them must be added here or the view will keep showing its
        /// old value.
        /// </summary>
        private void RaisePriceDependentPropertiesChanged()
        {
            RaisePropertyChanged(() => CanViewPrice);
            RaisePropertyChanged(() => IsInvoiceCartMode);
            RaisePropertyChanged(() => IsNormalCartMode);
            RaisePropertyChanged(() => IsRewardAvailable);
            RaisePropertyChanged(() => ShouldShowSubtotal);
            RaisePropertyChanged(() => ShouldShowRedeemInfo);
            RaisePropertyChanged(() => ShowPoints);
            RaisePropertyChanged(() => HasRoundingAdjustment);
            RaisePropertyChanged(() => HasShippingLineSelectionOptions);
            RaisePropertyChanged(() => ShippingFee);
            RaisePropertyChanged(() => Total);
            RaisePropertyChanged(() => TotalText);
            RaisePropertyChanged(() => TotalDiscount);
            RaisePropertyChanged(() => IsDiscounted);
            RaisePropertyChanged(() => UpdateMixedGroupCartItemsPriceCommand);
            RaisePropertyChanged(() => ConfirmCommand);
            RaisePropertyChanged(() => TaxInclusiveTotal);
            RaisePropertyChanged(() => InsuranceFeeVisible);
            RaisePropertyChanged(() => ToggleEditUnitInSalesReturnMainViewCommand);
            RaisePropertyChanged(() => ToggleEditRemarkInSalesReturnMainViewCommand);
            RaisePropertyChanged(() => ToggleEditCartItemMainViewCommand);
            RaisePropertyChanged(() => ToggleEditRemarkInCartItemMainViewCommand);
        }

        /// <summary>
        /// These three flags read cloud settings on every access rather than caching them.
        /// </summary>
        public bool EnableCartReload => Settings.CloudSettings.SettingsCart.EnableCartReload;
        public bool IsJourneyPlanVersion2Enable => Settings.CloudSettings.SettingsJourneyPlan.Version2;
        public bool IsCustomerProductLicenseEnable => Settings.CloudSettings.Product.EnableProductLicense;
        /// <summary>
        /// True on the first appearance, because Initialize sets ViewAppearedCount to 1, or while a
        /// forced rebuild is flagged by the customer reload message.
        /// </summary>
        public bool IsRebuildForced => IsRebuildTriggered || ViewAppearedCount == 1;

        /// <summary>
        /// Builds the B2B order from the cart before navigating, so the order page receives a
        /// snapshot taken at this moment.
        /// </summary>
        public async Task GoToOrderPage()
        {
            WpOrder order = _cart.GetCartAsB2bOrder(CartName);

            await base.EnsureSingleNavigationAsync(async () =>
            {
                // For FFM suppliers the order is marked as being created unless the cart was
                // opened to edit an existing order.
                if (this.Session.Supplier.IsFfm)
                {
                    order.IsCreating = InitialParameter.Mode != Mode.Edit;
                }

                OrderParameter p = new OrderParameter(order) { CartName = CartName };

                await Navigation.GoToOrderDetailPageAsync(p, true);
            });


            // This view model also subscribes to this message in SubscribeToEvents, so sending it
            // closes this cart view along with any other subscriber.
            MessagingCenter.Send<object>(this, "ShouldCloseViewsAfterPlacingOrder");
        }


        /// <summary>
        /// Opens the item details page for one row and folds the returned edit back into both the
        /// cart service and Items; a null result means the page returned nothing and the cart is
        /// left unchanged.
        /// </summary>
        public async Task ItemSelected(CartItemViewModel originalCartItem)
        {
            await base.EnsureSingleNavigationAsync(async () =>
            {
                Dialog.ShowLoading();
                Mode salesReturnMode = Mode.DefaultView;

                // Maps the cart's sales return validation mode to the page mode; None and Basic
                // share the plain SalesReturn mode, and outside sales return the page gets
                // DefaultView.
                if (IsSalesReturnMode)
                {
                    switch (SalesReturnValidationMode)
                    {
                        case SalesReturnValidationMode.None:
                        case SalesReturnValidationMode.Basic:
                            salesReturnMode = Mode.SalesReturn;
                            break;
                        case SalesReturnValidationMode.NoneWithPrice:
                            salesReturnMode = Mode.SalesReturnNoneWithPrice;
                            break;
                        case SalesReturnValidationMode.DocumentBinding:
                            salesReturnMode = Mode.SalesReturnDocumentBinding;
                            break;
                    }
                }

                // Product and line item are deep-cloned, so edits on the details page cannot touch
                // the objects still bound in Items until the result is applied here.
                var updatedCartLineItem = await Navigation.Navigate<ItemDetailsViewModel, ItemDetailsParameter, CartLineItemUpdate>(new ItemDetailsParameter()
                {
                    CartName = CartName,
                    Product = originalCartItem.Product.DeepClone(),
                    Mode = Mode.Edit,
                    SalesReturnMode = salesReturnMode,
                    CartLineItem = originalCartItem.CartLineItem.DeepClone()
                });

                if (updatedCartLineItem != null)
                {
                    var cartLineItem = updatedCartLineItem.CartLineItem;

                    // Deleting the only remaining row of an order being edited is refused with a
                    // toast, leaving both the cart and Items untouched.
                    if (updatedCartLineItem.IsDeleted)
                    {
                        if(Items.Count == 1 && IsEditMode)
                        {
                            Dialog.ShowToast(AppResource.DeleteLastItemErrorMessage);
                            return;
                        }

                        // The row is removed from the cart service before the view model list, by
                        // the original item's CartItemId.
                        this._cart.RemoveFromCart(originalCartItem.CartItemId, CartName);
                        this.Items.Remove(originalCartItem);
                    }
                    else
                    {
                        // These fields are taken from the original row, overwriting whatever the
                        // details page returned for them.
                        cartLineItem.BatchNumber = originalCartItem.BatchNumber;
                        cartLineItem.Remark = originalCartItem.Remark;
                        cartLineItem.ReturnReason = originalCartItem.ReturnReason;
                        cartLineItem.ToLocation = originalCartItem.ToLocation;
                        cartLineItem.SerialNumbers = originalCartItem.SerialNumbers;
                        cartLineItem.ShippingAddress = originalCartItem.ShippingAddress;
                        cartLineItem.SelectedIncotermType = originalCartItem.SelectedIncotermType;
                        cartLineItem.SelectedIncotermFrom = originalCartItem.SelectedIncotermFrom;
                        cartLineItem.SelectedIncotermTo = originalCartItem.SelectedIncotermTo;
                        cartLineItem.TradeAgreementValidationModel = originalCartItem.TradeAgreementValidationModel;

                        // A child row's quantity is reset to the quantity of the matching child
                        // inside its parent's PackageChildren, found by PackageParentId and then
                        // by the child's Id.
                        if (cartLineItem.IsChild)
                        {
                            var parent = Items.FirstOrDefault(x => x.CartLineItem.Id == cartLineItem.PackageParentId).CartLineItem.PackageChildren.FirstOrDefault(c => c.Id == cartLineItem.Id);
                            cartLineItem.Quantity = parent.Quantity;
                        }

                        // The cart service is updated before a new view model is built, so the
                        // service holds the edited line when the view model is created.
                        _cart.UpdateCartItem(cartLineItem, CartName);

                        var customer = this.Session.SelectedCustomer;
                        var branchId = GetBranchId();

                        // Built without a rebuild and without a product list, so the product
                        // already on the edited line is used and no price executor update runs.
                        var newCartItemViewModel = this.ToCartItemViewModel(cartLineItem, customer, branchId, false, null);

                        // Coupons are reapplied to the fresh view model before it replaces the old
                        // one in Items.
                        this.ApplyAllCouponsOnCartItem(newCartItemViewModel);

                        this.Items.Replace(i => i.CartItemId == newCartItemViewModel.CartItemId, newCartItemViewModel);


                        // Children are paired with the new parent's children by position, so both
                        // lists must hold the same children in the same order.
                        if (cartLineItem.IsParent)
                        {
                            var oldCartItemViewModel = Items.First(i => i.CartItemId == newCartItemViewModel.CartItemId || i.PackageItems.Any(child => child.CartItemId == newCartItemViewModel.CartItemId));
                            for (int index = 0; index < newCartItemViewModel.PackageItems.Count; index++)
                            {
                                var oldChildCartItemViewModel = oldCartItemViewModel.PackageItems[index];
                                var newChildCartItemViewModel = newCartItemViewModel.PackageItems[index];
                                // Child quantity is scaled by the parent quantity for display,
                                // e.g. a child at 2 per package under a parent of 3 becomes 6.
                                newChildCartItemViewModel.Quantity *= cartLineItem.Quantity;
                                this.Items.Replace(i => i.CartItemId == oldChildCartItemViewModel.CartItemId, newChildCartItemViewModel);
                            }
                        }

                        // When an individually priced child changes, the parent's prices are
                        // rebuilt as the sum of child price times quantity, e.g. children 2 × 5.00
                        // and 1 × 3.00 give the parent 13.00.
                        if (cartLineItem.IsChild && cartLineItem.IsPricedIndividually)
                        {
                            var cartItem = _cart.GetCartItemById(newCartItemViewModel.CartLineItem.PackageParentId, this.CartName);

                            cartItem.ProductRegularPrice = cartItem.PackageChildren.Sum(p => p.ProductRegularPrice * p.Quantity);
                            cartItem.ProductUnitPrice = cartItem.PackageChildren.Sum(p => p.ProductUnitPrice * p.Quantity);
                            // The parent is marked as price-edited after its prices are
                            // overwritten, then saved and replaced in Items with a newly built
                            // view model.
                            cartItem.IsPriceEdited = true;
                            _cart.UpdateCartItem(cartItem, this.CartName);
                            var parentCartItemViewModel = this.ToCartItemViewModel(cartItem, customer, branchId);

                            this.Items.Replace(i => i.CartItemId == parentCartItemViewModel.CartItemId, parentCartItemViewModel);
                        }

                        // Item subscriptions are dropped and re-added because Items now holds new
                        // view model instances; sales return carts use their own subscription set.
                        UnsubscribeToChangesToItems();

                        if (IsSalesReturnMode)
                        {
                            SubscribeToChangesToItemsSalesReturn();
                        }
                        else
                        {
                            SubscribeToChangesToItems();
                        }

                        PrintingService.PrintDebugInfo("todo: debug: cart: on select");

                        // Runs last, after both the cart service and Items hold the edited rows.
                        Update<EventArgs>();
                    }
                }
            });
        }


        /// <summary>
        /// The chosen date keeps the current pickup time of day, or the minimum pickup time when
        /// none is set or the result would fall before it; delivery dates cannot fall before today.
        /// </summary>
        public async Task SelectPickupOrDeliveryDate()
        {
            // Pickup dates cannot go before the minimum pickup time, while delivery dates are
            // bounded by today; the dialog opens on the current pickup time or preferred delivery
            // date.
            var minDate = this.IsPickupMethodSelected ? this.MinimumPickupDateTime : DateTime.Today;
            var store = this.CartPickupDetails.Store;
            var dateResult = await this.Dialog.GetDateAsync(this.IsPickupMethodSelected ? this.CartPickupDetails.PickupDateTime : this.PreferredDeliveryDate, minDate);
            if (dateResult.IsSuccessful)
            {
                if (this.IsPickupMethodSelected)
                {
                    // Keeps the existing time of day: with a pickup set at 14:30, picking another
                    // day gives that day at 14:30; with no pickup yet, the minimum pickup time of
                    // day is used.
                    var time = this.CartPickupDetails?.PickupDateTime?.TimeOfDay ?? this.MinimumPickupDateTime.TimeOfDay;
                    var date = dateResult.Value.Date;
                    var dateWithTime = new DateTime(date.Year, date.Month, date.Day) + time;
                    // If the combined value is earlier than the minimum, for example 09:00 on the
                    // day whose minimum is 16:00, the minimum itself is used.
                    if (dateWithTime < this.MinimumPickupDateTime) dateWithTime = this.MinimumPickupDateTime;
                    if (dateResult.IsSuccessful)
                    {
                        // A store's ClosesOn entries are matched against the English day name,
                        // case-insensitively, so an entry containing "sunday" rejects every Sunday
                        // and leaves the pickup unchanged.
                        if (store?.ClosesOn != null)
                        {
                            var dayOfWeekString = date.DayOfWeek.ToString();
                            if (store?.ClosesOn?.Any(i => i.Contains(dayOfWeekString, StringComparison.OrdinalIgnoreCase)) == true)
                            {
                                this.Dialog.Alert(AppResource.PickupDateErrorMessage, AppResource.InvalidDate, null);
                                return;
                            }
                        }

                        // The pickup time is only stored after the closed-day check passes, then
                        // UpdatePickupDetails persists it and revalidates.
                        this.CartPickupDetails.PickupDateTime = dateWithTime;
                        this.UpdatePickupDetails();
                    }
                }
                else
                {
                    if (dateResult.IsSuccessful)
                    {
                        // Only the date part is kept for delivery; the time of day is dropped.
                        this.PreferredDeliveryDate = dateResult.Value.Date;
                    }
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// Turns one cart line into its view model, optionally rebuilding the product from the
        /// repository or a supplied product list, then expands bundle and composite parents into
        /// child view models. Passing allProducts avoids one repository lookup per line during a
        /// full rebuild.
        /// </summary>
        private ItemViewModels.CartItemViewModel ToCartItemViewModel(Alvevo.Arclight.Base.Core.Models.Alvevo.CartLineItem cartItem, WpUser selectedUser, int branchId, bool shouldRebuild = false, IList<Alvevo.Arclight.Base.Core.Models.WordPress.WpProduct> allProducts = null, Cart cartDetails = null, IList<int> notVisibleProductIds = null, IncotermModel documentLevelIncoterm = null, bool isPriceRebuildDisabled = false)
        {
            ItemViewModels.CartItemViewModel cartItemVm = null;
            Alvevo.Arclight.Base.Core.Models.WordPress.WpProduct product = cartItem.Product;
            // The default trade agreement validation is reassigned on every call, before the
            // product lookup that uses it.
            cartItem.TradeAgreementValidationModel = _tradeAgreement.GetDefaultTradeAgreementValidationIncoterm(this, cartItem);
            if (shouldRebuild || product is null)
            {
                // A supplied product list is matched by either ProductId or the embedded product's
                // Id; without one, the repository is asked per line.
                WpProduct rebuildProduct = allProducts is null ? this._productRepository.GetProduct(CurrentSupplier, cartItem.ProductId, cartItem.TradeAgreementValidationModel) : allProducts.FirstOrDefault(i => i.Id == cartItem.ProductId || i.Id == cartItem.Product?.Id);
                InheritPriceHistory(product, rebuildProduct);
                // If no product is found, the product already on the line is kept, so the old
                // price history has been passed to nothing and the line goes on with its stored
                // product.
                product = rebuildProduct ?? product;

                cartItem.IsPartOfMixedSkuGroup = product.IsPartOfMixedSkuGroup;

                // Tax class and rate are recomputed only on rebuild or when the line had no
                // product, using the customer's tax exemption and the sales return validation
                // mode.
                string taxClass = CartService.GetTaxClassForCartItem(selectedUser?.IsTaxExempted, SalesReturnValidationMode, cartItem, product);
                cartItem.TaxClass = taxClass;
                cartItem.TaxRate = _tax.GetTaxRate(taxClass);
            }

            // Visibility is annotated on every call, rebuild or not, against the supplied list of
            // hidden product ids.
            _cart.AnnotateCartItemProductVisibility(cartItem, notVisibleProductIds);

            // Bundle children are matched to the parent product's bundle entries by product id;
            // First throws if a child's product is not among them.
            if (cartItem.IsBundleParent)
            {
                cartItemVm = GetCartItemViewModel(cartItem, product, selectedUser, branchId);
                ObservableCollection<ItemViewModels.CartItemViewModel> packageItems = new ObservableCollection<ItemViewModels.CartItemViewModel>();
                IEnumerable<WpBundleProduct> bundleProducts = product.BundleProductDetails.BundleProducts;
                for (int i = 0; i < cartItem.PackageChildren.Count(); i++)
                {
                    Alvevo.Arclight.Base.Core.Models.Alvevo.CartLineItem childCartItem = cartItem.PackageChildren.ElementAt(i);
                    WpBundleProduct bundleProduct = bundleProducts.First(
                        i => i.Product.Id == childCartItem.Product.Id);
                    ItemViewModels.CartItemViewModel packageItem = GetCartItemViewModel(childCartItem, bundleProduct.Product, selectedUser, branchId);
                    // Child names get a "- " prefix so they read as indented under the parent.
                    packageItem.ProductDisplayName = $"- {packageItem.ProductDisplayName}";
                    packageItems.Add(packageItem);
                }

                cartItemVm.PackageItems = packageItems;
            }
            else if (cartItem.IsCompositeParent)
            {
                cartItemVm = GetCartItemViewModel(cartItem, product, selectedUser, branchId);
                ObservableCollection<ItemViewModels.CartItemViewModel> packageItems = new ObservableCollection<ItemViewModels.CartItemViewModel>();
                // A null PackageChildren is treated as no children, and children without a product
                // are skipped.
                IList<Alvevo.Arclight.Base.Core.Models.Alvevo.CartLineItem> compositeChildItems = cartItem.PackageChildren ?? new List<Alvevo.Arclight.Base.Core.Models.Alvevo.CartLineItem>();
                for (int i = 0; i < compositeChildItems.Count(); i++)
                {
                    Alvevo.Arclight.Base.Core.Models.Alvevo.CartLineItem childCartItem = compositeChildItems.ElementAt(i);
                    WpProduct compositeChildProduct = childCartItem.Product;
                    if (compositeChildProduct != null)
                    {
                        string taxClass = CartService.GetTaxClassForCartItem(selectedUser?.IsTaxExempted ?? false, SalesReturnValidationMode, childCartItem, compositeChildProduct);
                        childCartItem.TaxClass = taxClass;
                        childCartItem.TaxRate = _tax.GetTaxRate(taxClass);
                        ItemViewModels.CartItemViewModel childCartItemVm = GetCartItemViewModel(childCartItem, compositeChildProduct, selectedUser, branchId);
                        // Each composite child gets its own tax class and rate before its price is
                        // updated from the composite settings.
                        UpdateCompositeChildProductPrice(childCartItem, childCartItemVm);
                        // In a document transfer cart, the unit price stored on the child line
                        // wins over the computed one and is marked as edited so later repricing
                        // keeps it.
                        if (CartName == "DocumentTransfer")
                        {
                            childCartItemVm.ProductUnitPrice = childCartItem.ProductUnitPrice;
                            childCartItemVm.IsPriceEdited = true;
                        }

                        childCartItemVm.CompositeDiscountPercentage = childCartItem.CompositeComponentDiscountPercentage;
                        childCartItemVm.ProductDisplayName = $"- {childCartItemVm.ProductDisplayName}";
                        packageItems.Add(childCartItemVm);
                    }
                }

                cartItemVm.PackageItems = packageItems;
                // Both tax-inclusive sums are price times quantity over the children, e.g.
                // children at 10.00 × 2 and 4.00 × 1 give 24.00.
                decimal displayPriceDiscountExTax = packageItems.Sum(i => i.ProductTaxInclusiveRegularPrice * i.Quantity);
                decimal displayActualPriceDiscountExTax = packageItems.Sum(i => i.ProductTaxInclusiveUnitPrice * i.Quantity);
                // An individually priced composite's unit price becomes the sum of its children's
                // unit price times quantity, except in a document transfer cart whose parent
                // already carries discounts.
                if (cartItemVm.Product.IsPricedIndividually)
                {
                    if (CartName != "DocumentTransfer" || cartItemVm.Discounts.IsNullOrEmpty())
                    {
                        cartItemVm.ProductUnitPrice = packageItems.Sum(i => i.ProductUnitPrice * i.Quantity);
                    }
                }

                cartItemVm.ParentProductTaxInclusiveRegularPrice = displayPriceDiscountExTax;
                cartItemVm.ParentProductTaxInclusiveUnitPrice = displayActualPriceDiscountExTax;
                cartItemVm.ParentTaxInclusiveTotal = displayActualPriceDiscountExTax;
                // Total and unit price are re-raised explicitly because the parent's values were
                // set after construction.
                cartItemVm.RaisePropertyChanged(() => cartItemVm.Total);
                cartItemVm.RaisePropertyChanged(() => cartItemVm.ProductUnitPrice);
                // Reward points on a composite parent are the sum of its children's points, and
                // only when loyalty rewards are available.
                if (IsRewardAvailable)
                {
                    cartItemVm.RewardPoints = packageItems.Sum(i => i.RewardPoints);
                }
            }
            else
            {
                // Only plain lines receive the cart details and document-level incoterm.
                cartItemVm = GetCartItemViewModel(cartItem, product, selectedUser, branchId, cartDetails, documentLevelIncoterm);
            }

            // The price executor runs only when rebuilding, and can be suppressed with
            // isPriceRebuildDisabled so stored prices survive a rebuild.
            if (shouldRebuild && !isPriceRebuildDisabled)
            {
                _lineItemPriceExecutor.UpdateProductPrice(cartItemVm);
            }

            return cartItemVm;
        }


        /// <summary>
        /// Chooses the item view model class from the line's runtime type; stock count lines are
        /// checked first, then sales return lines, and everything else gets the general cart item
        /// view model.
        /// </summary>
        private ItemViewModels.CartItemViewModel GetCartItemViewModel(Alvevo.Arclight.Base.Core.Models.Alvevo.CartLineItem cartItem, WpProduct product, WpUser selectedUser, int branchId, Cart cartDetails = null, IncotermModel documentLevelIncoterm = null)
        {
            // Per-line price editing needs the cart-level edit permission and either a variable
            // product or a bundle that is not priced individually.
            var canEditProductPrice = CanEditPrice && (product.IsVariable || (product.IsBundle && !product.IsPricedIndividually));
            if (cartItem is StockCountCartItem stockCountCartItem)
            {
                return new OrderPromptingCartItemViewModel(this, selectedUser, PointConguration, product, stockCountCartItem, CurrencySymbol, canEditProductPrice, branchId, CartName, _productIntegrity, _cart, _lineItemPriceExecutor, Settings, _reward, _tax, _lineItemDiscountService, CurrentUser, IsDirectB2C);
            }

            if (cartItem is Alvevo.Arclight.Base.Core.Models.Alvevo.SalesReturnCartLineItem salesReturnCartLineItem)
            {
                // Inside a sales return, a minimum stock holding cart gets its own view model and
                // skips the document price fallback below.
                if (BaseCatalogProductItemViewModel.IsMinimumStockHoldingCart(this))
                {
                    return new MinimumStockHoldingCartItemViewModel(this, selectedUser, product, cartItem, branchId, _productIntegrity, _cart, _lineItemPriceExecutor, Settings, _reward, _tax, _lineItemDiscountService, CurrentUser);
                }

                // A sales return line with a zero unit price takes the price from its source
                // document, and this writes to the cart line itself.
                if (cartItem.ProductUnitPrice == 0)
                {
                    cartItem.ProductUnitPrice = salesReturnCartLineItem.UnitPriceBasedOnDocument;
                }

                return new SalesReturnCartItemViewModel(this, selectedUser, product, cartItem, CurrencySymbol, branchId, CartName, SalesReturnValidationMode, _productIntegrity, _cart, _lineItemPriceExecutor, Settings, _reward, _tax, _lineItemDiscountService, CurrentUser);
            }

            return new ItemViewModels.CartItemViewModel(this, selectedUser, PointConguration, product, cartItem, CurrencySymbol, canEditProductPrice, branchId, CartName, _productIntegrity, _cart, _lineItemPriceExecutor, Settings, _reward, _tax, _lineItemDiscountService, CurrentUser, IsEditMode, cartDetails, this._tradeAgreement, documentLevelIncoterm, IsPriceRelatedInformationDisabled);
        }


        /// <summary>
        /// Opens the customer picker in the background and returns true at once, before the user
        /// has chosen anything.
        /// </summary>
        private bool SwitchUser()
        {
            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    WpUser selectedUser = await Navigation.GoToCustomersPageAsync(NorroVoEnum.None);
                    // A cancelled picker (null) or choosing the customer already selected changes
                    // nothing.
                    if (selectedUser != null && SelectedUser.User?.Id != selectedUser.Id)
                    {
                        // Clear existing incoterm when selected user has changed
                        Session.SetIncoterm(null);
                        // Session customer changes after the incoterm is cleared; the currency
                        // symbol is read again and the flags let the cart initialize again for the
                        // new customer.
                        Session.SetSelectedCustomer(selectedUser);
                        CurrencySymbol = Settings.CurrencySymbol;
                        IsSelectedUserChanged = true;
                        ShouldPreventInitialize = false;

                        await RaisePropertyChanged(() => SelectedUser);
                    }
                });
            });

            return true;
        }

        /// <summary>
        /// Warning: Sets the CheckoutAddons to the checkout addon service
        /// thus, overwriting any CheckoutAddons stored there
        /// </summary>
        private async Task ProceedAsync()
        {
            // Validation runs even though CanProceed already passed, so the latest cart and add-on
            // state is checked right before proceeding.
            if (!CanProceed)
            {
                return;
            }

            SaveCheckoutAddonThenValidateOrderViaApi();

            // Ensures the message list exists before Any is called on it.
            if (PlaceOrderErrorMessages is null)
            {
                PlaceOrderErrorMessages = new ObservableCollection<string>();
            }

            // Any message stops here, refreshing the cart state instead of proceeding.
            if (PlaceOrderErrorMessages.Any())
            {
                UpdateCartUiState();
                return;
            }

            // Both proceed paths run in order on a background task; the method returns before they
            // finish.
            RunInBackground(async () =>
            {
                await ProceedMinimumStockHoldingAsync();
                await ProceedNonMinimumStockHoldingAsync();
            });
        }


        /// <summary>
        /// Returns the cached line items unless a reload is asked for; an empty cache is always
        /// read again from the cart service.
        /// </summary>
        private List<Alvevo.Arclight.Base.Core.Models.Alvevo.CartLineItem> GetCartItems(bool isReloading = false)
        {
            if (!isReloading)
            {
                if (!_cartItems.IsNullOrEmpty())
                {
                    return _cartItems;
                }
            }

            List<Alvevo.Arclight.Base.Core.Models.Alvevo.CartLineItem> cartItems = _cart.GetCartItems(CartName).ToList();

            // Submission carts get their totals and subtotals set on the freshly read items before
            // they are cached.
            if (UiUtils.IsSubmissionCart(this))
            {
                CartService.SetTotalAndSubtotalInOrderItemsForSubmission(
                    cartItems,
                    false);
            }

            _cartItems.Clear();
            _cartItems.AddRange(cartItems);

            return _cartItems;
        }


        /// <summary>
        /// Validates the cart and, for document transfers, checks transferred quantities before
        /// opening the order page in confirmation mode; any failure shows a message or stops
        /// without navigating.
        /// </summary>
        private async Task GoToOrderConfirmationAsync()
        {
            SaveCheckoutAddonAfterEditing();
            // Add-ons are saved before the order is built from memory, and the offline document
            // number is annotated on that order object.
            WpOrder order = GetCartFromRam();

            await _cart.AnnotateOfflineDocumentNumberAsync(order);

            IList<WpStockCountEventItem> stockCountEventItems = _cart.GetCartItemsAsStockCountEventItems(CartName);
            // Invoice fetching, validation and the transfer checks only run for a selected
            // customer outside direct B2C.
            if (HasCustomer && !IsDirectB2C)
            {
                FetchAndCacheOutstandingInvoicesForSelectedUser();

                SaveCheckoutAddonThenValidateOrderViaApi();
                if (IsValidationFailing)
                {
                    return;
                }

                if (string.Equals(CartName, "DocumentTransfer", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var cartItem in order.LineItems)
                    {
                        // Only transferred, non-child rows are checked, and only Invoice and Goods
                        // Received Note document types may take a transfer.
                        if (!cartItem.IsChild && cartItem.TransferredFrom != null)
                        {
                            if (SelectedDocumentType == "Invoice" || SelectedDocumentType == "Goods Received Note")
                            {
                                // Rows sharing a LineItemId are summed: two rows with the same id
                                // at 3 and 4 give 7, so an untransferred quantity of 5 shows the
                                // alert and stops.
                                var transferredQuantity = order.LineItems.Where(i => 
                                    i.LineItemId == cartItem.LineItemId).ToList().Sum(i => i.Quantity);

                                if (transferredQuantity <= cartItem.UntransferredQuantity)
                                {
                                    continue;
                                }
                                else
                                {
                                    await Dialog.AlertAsync("Transferred quantity is greater than untransferred quantity", "Invalid Document Transfer");
                                    return;
                                }
                            }
                            else
                            {
                                await Dialog.AlertAsync("Invalid document type for document transfer", "Invalid Document Type");
                                return;
                            }
                        }
                    }
                }
             }

            // Navigation should only be performed if user has sufficient credit, so run this at the end of its tasks
            await EnsureSingleNavigationAsync(async () =>
            {
                if (Session.Supplier.IsFfm)
                {
                    order.IsCreating = InitialParameter.Mode != Mode.Edit;
                }

                // Payment method items go along only for invoices; every other document type gets
                // an empty list.
                await Navigation.GoToOrderDetailPageAsync(new OrderParameter(order)
                {
                    Mode = Mode.Confirmation,
                    StockCountEventItems = stockCountEventItems,
                    CartName = CartName,
                    PaymentMethodItems = SelectedDocumentType == "Invoice"
                        ? MultiPaymentMethodItems.ToList()
                        : new List<DocumentItemViewModel>()
                });
            });
        }


        /// <summary>
        /// Reward points are stored before the signature upload, and the delivery date is saved
        /// last.
        /// </summary>
        private async Task SaveAllCartInformationAsync()
        {
            if (IsRewardAvailable && !IsRedeemMode)
            {
                _cart.UpdatePointsEarned(CartName, TotalRewardPoints);
            }

            await UploadAndSaveToCartSignatureAsync();
            UpdatePreferredDeliveryDate();
        }


        /// <summary>
        /// Converts each bindable add-on to its stored form and replaces the add-on service's set
        /// for this cart; Dictionary.Add throws if two add-ons share a key.
        /// </summary>
        private void SaveCheckoutAddonAfterEditing()
        {
            Dictionary<string, WpCheckoutAddOn> checkoutAddOns = new Dictionary<string, WpCheckoutAddOn>();

            foreach (KeyValuePair<string, WpCheckoutAddOn> checkout in CheckoutAddOns.Select(x => new KeyValuePair<string, WpCheckoutAddOn>(x.Key, x.ConvertToWpCheckoutAddon())).ToList())
            {
                checkoutAddOns.Add(checkout.Key, checkout.Value);
            }

            _checkoutAddonService.SetCheckoutAddOns(CartName, checkoutAddOns);
        }


        /// <summary>
        /// Asks for confirmation, then stores the cart as an offline order with status "Draft",
        /// broadcasts it, empties the cart and closes the view.
        /// </summary>
        private void SaveAsDraft()
        {
            if (!CanSaveAsDraft)
            {
                return;
            }

            IsMenuVisible = false;

            RunInBackground(async () =>
            {
                bool shouldProceed = await Dialog.ConfirmAsync(
                    AppResource.SaveAsDraftConfirmationMessage,
                    AppResource.SaveAsDraft);

                if (!shouldProceed)
                {
                    return;
                }

                // The order snapshot is taken before ResetCart, so the draft keeps the items that
                // the reset then removes.
                WpOrder order = GetCartFromRam();

                await _cart.AnnotateOfflineDocumentNumberAsync(order);

                // Mark the order as a draft so that user can resume editing next time
                order.IsDraftOrder = true;
                // The order is saved offline before the DraftOrderCreated message, so listeners
                // can find it already stored.
                _orderRepository.InsertOfflineOrder(Session.Supplier, order, "Draft");

                MessagingCenter.Send<object, WpOrder>(this, "DraftOrderCreated", order);

                _cart.ResetCart(CartName);

                // Closing runs on the UI thread because the rest of this work runs on a background
                // task.
                RunInForeground(() => Navigation.Close(this));
            });
        }


        /// <summary>
        /// With no preferred date, nothing is written, so a date already stored on the cart stays.
        /// </summary>
        private void UpdatePreferredDeliveryDate()
        {
            if (PreferredDeliveryDate.HasValue)
            {
                // SpecifyKind relabels the value as UTC without shifting it, so a local midnight
                // is stored as midnight UTC.
                DateTime date = DateTime.SpecifyKind(PreferredDeliveryDate.Value, DateTimeKind.Utc);
                this._cart.SetPreferredDeliveryDate(CartName, date);
            }
        }


        /// <summary>
        /// Saves add-ons, builds the order from memory, sets branch, payment, license and backorder
        /// fields on it, validates it, and publishes the combined messages on the UI thread; any
        /// exception is only logged, leaving the earlier messages in place.
        /// </summary>
        private void SaveCheckoutAddonThenValidateOrderViaApi()
        {
            try
            {
                // A null name is treated as empty and surrounding spaces are removed before the
                // name checks and validation.
                string trimmmedCartName = (CartName ?? "").Trim();
                #region Call Checkout Addon Service
                SaveCheckoutAddonAfterEditing();
                #endregion

                // CAREFUL: These are for RAM, anything is derived in this ViewModel instead of comes from
                // library or `Session`
                WpOrder orderWithCheckoutAddon = GetCartFromRam();
                #region Set From Branch Id to Main Branch Id 

                // The rewards check is case-insensitive and exact, while any name containing
                // "_Edit" also takes the main cart's branch.
                bool isRewardsCart = "RewardsCart".Equals(trimmmedCartName, StringComparison.OrdinalIgnoreCase);
                bool isRedeemMode = trimmmedCartName.Contains("_Edit", StringComparison.OrdinalIgnoreCase); 

                if (isRewardsCart || isRedeemMode)
                {
                    // Set From Branch Id to Main Branch Id when cart is a redemption or return rewards type cart
                    int branchIdFromMainCart = GetBranchIdFromMainCart();
                    // A main-cart branch id of 0 falls back to this cart's own branch id.
                    orderWithCheckoutAddon.FromBranchId = branchIdFromMainCart == 0 ? GetBranchId() : GetBranchIdFromMainCart();
                }
                #endregion
                if (HasPaymentMethodItems)
                {
                    // Paid amount is the sum of outstanding amounts on the selected payment items,
                    // e.g. 40 and 60 give 100.
                    orderWithCheckoutAddon.PaidAmount = MultiPaymentMethodItems.Sum(i => i.OutstandingAmount);
                }
                if (IsCustomerProductLicenseEnable && !Items.IsNullOrEmpty())
                {
                    bool isProductLicenseExpired = Items.Any(i => i.IsProductLicenseExpired);
                    // A license counts as blocked when its match mechanism contains the lowercase
                    // text "block"; the check is case-sensitive.
                    bool isProductLicenseBlocked = Items.Any(i => i.SelectedProductGroupMatchModel != null && !string.IsNullOrEmpty(i.SelectedProductGroupMatchModel.Mechanism) && i.SelectedProductGroupMatchModel.Mechanism.Contains("block"));
                    orderWithCheckoutAddon.IsProductLicenseExpired = isProductLicenseExpired;
                    orderWithCheckoutAddon.IsProductLicenseBlocked = isProductLicenseBlocked;
                }

                if (IsDocumentTypeGoodsReceivedNote)
                {
                    // Goods received notes skip the quantity backorder validator.
                    orderWithCheckoutAddon.IsQuantityBackorderValidatorBypass = true;
                }

                ValidationResult = this._validation.Validate(orderWithCheckoutAddon, trimmmedCartName);
                #region Combine the checkout addons' and document validation messages for UI

                // Validator messages come first, then one "please fill" message per required
                // add-on that has no value.
                List<string> errorMessages = new List<string>();

                if (ValidationResult.IsFailed)
                {
                    foreach (string message in ValidationResult.ErrorMessages)
                    {
                        errorMessages.Add(message);
                    }
                }

                foreach (Alvevo.Arclight.Base.Core.ItemViewModels.BaseCheckoutAddonItemViewModel checkoutAddon in CheckoutAddOns)
                {
                    if (checkoutAddon.IsRequired && !checkoutAddon.HasValue)
                    {
                        string translatedCheckoutAddonKey = checkoutAddon.TranslatedKey;
                        string message = string.Format(AppResource.PleaseFillFieldFormat, translatedCheckoutAddonKey);
                        errorMessages.Add(message);
                    }
                }

                // The message list is replaced as a whole on the UI thread, which triggers the
                // validity and command notifications in its setter.
                RunInForeground(() =>
                {
                    // Important to note that no checks required after this, early return if cannot meet criteria should occur above
                    PlaceOrderErrorMessages = errorMessages.ToObservableCollection();
                    RaisePropertyChanged(() => DisplayErrorItemsString);
                    UpdateCartUiState();
                });
                #endregion
            }
            catch (Exception exc)
            {
                PrintingService.PrintDebugInfo(exc);
            }
        }


        /// <summary>
        /// Refreshes the selected customer at most once per view model so credit checks see current
        /// data; with no customer, or once done, it returns at once.
        /// </summary>
        private async Task FetchLatestUserToCheckCreditLimitAsync()
        {
            if (SelectedUser.User is null || IsUserFetchedOnceToDoValidation)
            {
                return;
            }

            WpUser selectedUser;

            // Any fetch failure falls back to the locally cached user.
            try
            {
                selectedUser = await _userRepository.FetchAndCacheUserAsync(CurrentSupplier, SelectedUser.User.Id);
            }
            catch
            {
                selectedUser = _userRepository.GetUser(CurrentSupplier, SelectedUser.User.Id);
            }

            // The refreshed user goes into Session, outstanding invoices are refreshed and the
            // cart's customer record is updated with it.
            Session.SetSelectedCustomer(selectedUser);
            FetchAndCacheOutstandingInvoicesForSelectedUser();
            _cart.UpdateCartCustomer(selectedUser, CartName, false, true, true);
            // Set last, so an exception in the steps above leaves the flag false and the fetch is
            // tried again next time.
            IsUserFetchedOnceToDoValidation = true;
        }


        private void SaveCartItemWithoutBatchNumber()
        {
            // Flattens Items into cart lines with each parent followed by its children, passing
            // the parent's CartItemId for each child.
            List<Alvevo.Arclight.Base.Core.Models.Alvevo.CartLineItem> cartItems = new List<Alvevo.Arclight.Base.Core.Models.Alvevo.CartLineItem>();
            foreach (ItemViewModels.CartItemViewModel item in Items)
            {
                cartItems.Add(CartLineItemFactoryWithoutBatchNumber(item, null, false));

                // we handle sorting product as there is no way to differentiate between parent and child package when adding to cart
                if (item.IsPackageParent)
                {
                    foreach (ItemViewModels.CartItemViewModel child in item.PackageItems)
                    {
                        cartItems.Add(CartLineItemFactoryWithoutBatchNumber(child, item.CartItemId, true));
                    }
                }
            }

            _cart.AddOrUpdateCartItemsWithoutBatchNumber(cartItems, CartName, false);
        }

        /// <summary>
        /// Sales Order is always offered and comes first, followed where permitted by Quotation,
        /// Cash Sales and Invoice in that order.
        /// </summary>
        private List<string> InitializePossibleDocumentTypes ()
        {
            List<string> possibleDocumentTypes = new List<string> { "Sales Order" };
            if (CanCreateQuotations)
                possibleDocumentTypes.Add("Quotation");
            var canCreateCashSales = Session.CurrentUser.Can("create_cash_sales");
            var canCreateInvoice = Session.CurrentUser.Can("create_invoices");
            if (canCreateCashSales)
                possibleDocumentTypes.Add("Cash Sales");
            if (canCreateInvoice)
                possibleDocumentTypes.Add("Invoice");
            return possibleDocumentTypes;
        }


        /// <summary>
        /// Splits the gap between total and selected payments: a 100 total with 120 selected gives
        /// 0 needed and 20 exceeded, and with 70 selected gives 30 needed and 0 exceeded.
        /// </summary>
        void CalculatePaymentNeededToPayAndExceededAmount()
        {
            var totalSelectedOutstandingAmount = MultiPaymentMethodItems.Sum(i => i.OutstandingAmount);           
            var paymentDiff = TotalAfterDiscount - totalSelectedOutstandingAmount;       

            PaymentNeededToPay = paymentDiff < 0 ? 0 : paymentDiff;
            ExceededPaymentAmount = paymentDiff < 0 ? paymentDiff * -1 : 0;
            RaisePropertyChanged(() => IsPaymentExceeded);
        }



        void CalculateTotalSalesReturn()
        {
            // In document binding mode every item must be a SalesReturnCartItemViewModel; the cast
            // throws otherwise.
            if (IsSalesReturnDocumentBindingMode)
            {
                TotalSalesReturn = Items.Cast<SalesReturnCartItemViewModel>().Sum(x => x.TotalPrice);
            }
            else
            {
                TotalSalesReturn = Items.Sum(x => x.Total);
            }


            // Both the tax-inclusive and tax-exclusive totals get rounded when rounding
            // adjustments are enabled; otherwise they equal the unrounded totals.
            TotalSalesReturnTaxInclusiveAfterRoundingAdjustment = EnableRoundingAdjustments ? MathUtil.RoundToFiveCents(TaxInclusiveTotal) : TaxInclusiveTotal;
            TotalSalesReturnAfterRoundingAdjustment = EnableRoundingAdjustments ? MathUtil.RoundToFiveCents(TotalSalesReturn) : TotalSalesReturn;
            // The adjustment is rounded minus unrounded for whichever total is displayed; if
            // rounding returns 10.05 for 10.03, the adjustment is 0.02, and 0 when rounding is
            // off.
            RoundingAdjustment = ShouldDisplayPriceInclusiveOfTax ?
                TotalSalesReturnTaxInclusiveAfterRoundingAdjustment - TaxInclusiveTotal :
                TotalSalesReturnAfterRoundingAdjustment - TotalSalesReturn;
        }


        /// <summary>
        /// Refreshes the pickup bindings, writes the pickup details and an ISO 8601 "Pickup
        /// Date/Time" custom field to the cart, then revalidates; the field value is null when no
        /// time is set.
        /// </summary>
        void UpdatePickupDetails()
        {
            RaisePropertyChanged(() => SelectedBranch);
            RaisePropertyChanged(() => HasSelectedPickupDateTime);
            RaisePropertyChanged(() => HasPickupSelectedBranch);
            RaisePropertyChanged(() => CartPickupDetails);

            _cart.UpdatePickupDetails(CartName, CartPickupDetails);
            _cart.AddOrUpdateCustomField("Pickup Date/Time", CartPickupDetails.PickupDateTime?.ToIso8601Format(), CartName);
            SaveCheckoutAddonThenValidateOrderViaApi();
        }


        /// <summary>
        /// Reads the cart's stored document type and decides whether the selector is shown; a
        /// credit note hides the selector and returns before the default below, so it stays a
        /// credit note.
        /// </summary>
        void InitializeDocumentTypeSelection()
        {
            SelectedDocumentType = _cart.GetCartDocumentType(CartName);

            if (SelectedDocumentType == "Credit Note")
            {
                ShouldShowDocumentType = false;
                return;
            }
            // The selector appears only with more than one choice, and never for minimum stock
            // holding carts or goods received notes.
            if (PossibleDocumentTypes.Count > 1)
            {
                ShouldShowDocumentType = !IsMinimumStockHoldingCart && !IsDocumentTypeGoodsReceivedNote;
                if (IsDocumentTypeGoodsReceivedNote)
                {
                    ShouldShowShippingProgressBar = false;
                    CanSelectDeliveryDate = false;
                }
            }
            // An empty stored type takes the first possible type; First throws if
            // PossibleDocumentTypes is empty.
            if (string.IsNullOrEmpty(SelectedDocumentType))
                SelectedDocumentType = PossibleDocumentTypes.First();
        }


        /// <summary>
        /// Shipping lines are refreshed before the option lists are built from them; pickup details
        /// and insurance lines are read afterwards.
        /// </summary>
        async Task UpdateShippingInsuranceRelatedDetailsAsync() 
        {
            await UpdateCartShippingLinesAsync();
            InitializeShippingLinesOptions(false);
            InitializeSelectedShippingLines();
            CartPickupDetails = GetPickupDateTime();
            InsuranceLines = _cart.GetInsuranceLines(CartName);
        }


        /// <summary>
        /// Fills the preferred delivery date from the cart or today; in edit mode with delivery
        /// date selection off, the existing value is left as it is instead of being cleared.
        /// </summary>
        void InitializePreferredDeliveryDate()
        {
            if (IsEditMode)
            {
                if (CanSelectDeliveryDate)
                {
                    var cartPreferredDeliveryDate = _cart.GetPreferredDeliveryDate(CartName);
                    PreferredDeliveryDate = cartPreferredDeliveryDate ?? DateTime.Today;
                }
                return;
            }
            
            if (CanSelectDeliveryDate)
            {
                var cartPreferredDeliveryDate = _cart.GetPreferredDeliveryDate(CartName);
                PreferredDeliveryDate = cartPreferredDeliveryDate ?? DateTime.Today;
            }
            else
                PreferredDeliveryDate = null;
        }

     

        /// <summary>
        /// Pickup uses the stored shipping lines as they are, while delivery recalculates
        /// table-rate fees through the cloud.
        /// </summary>
        async Task UpdateCartShippingLinesAsync()
        {
            if (IsPickupMethodSelected)
            {
                CartShippingLines = _cart.GetCartShippingLines(CartName);
            }
            else
            {
                CartShippingLines =  _cart.GetCartShippingLines(CartName);
                CartShippingLines = await CalculateTableRateShippingFeeFromCloudAsync(CartShippingLines);                 
            }
        }
        #endregion


        /// <summary>
        /// Raised through DeleteSwipeEventFunction; subscribers are notified when a delete swipe
        /// closes.
        /// </summary>
        public delegate void DeleteSwipeClosed();


        public event DeleteSwipeClosed OnDeleteSwipeClosed;


        /// <summary>
        /// Hides the base Mode and, unlike IsEditMode, reads InitialParameter without a null check,
        /// so it needs the parameter set.
        /// </summary>
        public new Mode Mode => InitialParameter.Mode;


        /// <summary>
        /// Any cart name containing "take_count_take_order", matched case-sensitively, has no
        /// summary.
        /// </summary>
        public bool HasSummary => !CartName.Contains("take_count_take_order");


        private string _fromBranch;

        /// <summary>
        /// Ordinal string comparison; a change also re-raises HasFromBranch.
        /// </summary>
        public string FromBranch
        {
            get => _fromBranch;
            set
            {
                if (string.Equals(_fromBranch, value, StringComparison.Ordinal))
                {
                    return;
                }

                _fromBranch = value;
                RaisePropertyChanged(() => HasFromBranch);
                RaisePropertyChanged(() => FromBranch);
            }
        }


        private string _toBranch;

        public string ToBranch
        {
            get => _toBranch;
            set
            {
                if (string.Equals(_toBranch, value, StringComparison.Ordinal))
                {
                    return;
                }

                _toBranch = value;
                RaisePropertyChanged(() => HasToBranch);
                RaisePropertyChanged(() => ToBranch);
            }
        }


        /// <summary>
        /// An empty or null branch hides it; a whitespace-only value still counts as present here,
        /// unlike HasCreatedBy.
        /// </summary>
        public bool HasFromBranch => !string.IsNullOrEmpty(FromBranch);


        public bool HasToBranch => !string.IsNullOrEmpty(ToBranch);


        private string _createdBy;

        public string CreatedBy
        {
            get => _createdBy;
            set
            {
                if (string.Equals(_createdBy, value, StringComparison.Ordinal))
                {
                    return;
                }

                _createdBy = value;
                RaisePropertyChanged(() => HasCreatedBy);
                RaisePropertyChanged(() => CreatedBy);
            }
        }


        /// <summary>
        /// Whitespace-only text counts as no creator.
        /// </summary>
        public bool HasCreatedBy => !string.IsNullOrWhiteSpace(CreatedBy);


        private IList<WpSmFeeMethod> _insuranceLines;

        /// <summary>
        /// The change check uses object.Equals, which for a plain List compares references, so a
        /// new list with the same lines still raises every fee and total notification.
        /// </summary>
        public IList<WpSmFeeMethod> InsuranceLines
        {
            get => _insuranceLines;
            set
            {
                if (Equals(InsuranceLines, value))
                {
                    return;
                }

                _insuranceLines = value;
                RaisePropertyChanged(() => InsuranceFee);
                RaisePropertyChanged(() => Total);
                RaisePropertyChanged(() => TotalText);
                RaisePropertyChanged(() => TotalDiscount);
                RaisePropertyChanged(() => IsDiscounted);
                RaisePropertyChanged(() => UpdateMixedGroupCartItemsPriceCommand);
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => TaxInclusiveTotal);
                RaisePropertyChanged(() => HasInsuranceLines);
                RaisePropertyChanged(() => InsuranceFeeVisible);
                RaisePropertyChanged(() => InsuranceLines);
            }
        }


        /// <summary>
        /// A null list or a null Cost counts as zero, e.g. costs 5, null and 3 give 8.
        /// </summary>
        public decimal InsuranceFee => InsuranceLines?.Sum(x => x.Cost ?? decimal.Zero) ?? decimal.Zero;


        public bool HasInsuranceLines => InsuranceLines != null && InsuranceLines.Any();


        /// <summary>
        /// Shown only with prices visible, and then either because the setting enables it or
        /// because lines already exist.
        /// </summary>
        public bool InsuranceFeeVisible =>
            CanViewPrice && (Settings.CloudSettings.Ordering.EnableInsuranceFee || HasInsuranceLines);


        public ICommand GoToTermsAndConditions
        {
            // A new command is built on each read; the async work is not awaited by the caller.
            get { return new Command(async () => { await GoToTermsAndConditionsAsync(); }); }
        }


        private WpCloudPdfTemplate _selectedTermsConditions;

        public WpCloudPdfTemplate SelectedTermsConditions
        {
            get => _selectedTermsConditions;
            set
            {
                if (Equals(_selectedTermsConditions, value))
                {
                    return;
                }

                _selectedTermsConditions = value;
                RaisePropertyChanged(() => HasTermsConditions);
                RaisePropertyChanged(() => SelectedTermConditionsCount);
                RaisePropertyChanged(() => TermsAndConditionsText);
                RaisePropertyChanged(() => SelectedTermsConditions);
            }
        }


        private bool _canEditPrice;

        public bool CanEditPrice
        {
            get => _canEditPrice;
            private set
            {
                if (_canEditPrice == value)
                {
                    return;
                }

                _canEditPrice = value;
                RaisePropertyChanged(() => CanEditPrice);
            }
        }


        /// <summary>
        /// Shipping fee editing needs a customer and the shipping edit flag; the insurance command
        /// below only needs a customer.
        /// </summary>
        public ICommand EditShippingFeeCommand
        {
            get
            {
                return new Command(async () =>
                    {
                        await EditShippingOrInsuranceFeeCommandAsync(FeeLinesType.Shipping);
                    }, () => HasCustomer && CanEditShippingFee);
            }
        }


        public ICommand EditInsuranceFeeCommand
        {
            get { return new Command(async () => { await EditShippingOrInsuranceFeeCommandAsync(FeeLinesType.Insurance); }, () => HasCustomer); }
        }


        private IList<PersonalizedProduct> _mixedSkuVolumePricingRules;

        public IList<PersonalizedProduct> MixedSkuVolumePricingRules
        {
            get => _mixedSkuVolumePricingRules;
            set
            {
                if (Equals(MixedSkuVolumePricingRules, value))
                {
                    return;
                }

                _mixedSkuVolumePricingRules = value;
                RaisePropertyChanged(() => UpdateMixedGroupCartItemsPriceCommand);
                RaisePropertyChanged(() => MixedSkuVolumePricingRules);
            }
        }


        private IList<int> _mixedGroupTagIds;

        public IList<int> MixedGroupTagIds
        {
            get => _mixedGroupTagIds;
            set
            {
                if (Equals(MixedGroupTagIds, value))
                {
                    return;
                }

                _mixedGroupTagIds = value;
                RaisePropertyChanged(() => UpdateMixedGroupCartItemsPriceCommand);
                RaisePropertyChanged(() => MixedGroupTagIds);
            }
        }


        /// <summary>
        /// A new Command is returned on each read, so raising this property's change makes bound
        /// controls pick up a fresh command.
        /// </summary>
        public ICommand UpdateMixedGroupCartItemsPriceCommand
        {
            get { return new Command<CartItemViewModel>(item => { UpdateMixedGroupCartItemsPrice(item); }); }
        }


        public ICommand UpdateSameSKUCartItemsPriceCommand
        {
            get { return new Command(() => UpdateSameSKUCartItemsPriceAsync()); }
        }


        /// <summary>
        /// Expects ValidationResult and PlaceOrderErrorMessages to be set; either being null makes
        /// this throw.
        /// </summary>
        public bool IsValidationFailing =>
            ValidationResult.IsFailed || PlaceOrderErrorMessages.Any();


        private bool _isUserFetchedOnceToDoValidation;

        public bool IsUserFetchedOnceToDoValidation
        {
            get => _isUserFetchedOnceToDoValidation;
            set
            {
                if (_isUserFetchedOnceToDoValidation == value)
                {
                    return;
                }

                _isUserFetchedOnceToDoValidation = value;
                RaisePropertyChanged(() => IsUserFetchedOnceToDoValidation);
            }
        }


        /// <summary>
        /// Quotations need a rep app configuration and the quotation setting together.
        /// </summary>
        private bool CanCreateQuotations => AppConfiguration.IsRep
                                            && Settings.CloudSettings.Ordering.EnableQuotationCreate;


        private AggregatedValidatorResult _validationResult;

        public AggregatedValidatorResult ValidationResult
        {
            get => _validationResult;
            // Besides its own notification, a change re-raises the validity, proceed and confirm
            // bindings that read it.
            set
            {
                if (Equals(_validationResult, value))
                {
                    return;
                }

                _validationResult = value;
                RaisePropertyChanged(() => UpdateMixedGroupCartItemsPriceCommand);
                RaisePropertyChanged(() => IsValidationFailing);
                RaisePropertyChanged(() => CanProceed);
                RaisePropertyChanged(() => SouldShowProceedMessage);
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => ValidationResult);
            }
        }


        private ObservableCollection<string> _placeOrderErrorMessages;

        public ObservableCollection<string> PlaceOrderErrorMessages
        {
            get => _placeOrderErrorMessages;
            // Replacing the list, not changing its contents, drives these notifications, which is
            // why validation assigns a new collection each time.
            set
            {
                if (Equals(PlaceOrderErrorMessages, value))
                {
                    return;
                }

                _placeOrderErrorMessages = value;
                RaisePropertyChanged(() => UpdateMixedGroupCartItemsPriceCommand);
                RaisePropertyChanged(() => IsValidationFailing);
                RaisePropertyChanged(() => CanProceed);
                RaisePropertyChanged(() => SouldShowProceedMessage);
                RaisePropertyChanged(() => DisplayErrorItemsString);
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => PlaceOrderErrorMessages);
            }
        }


        /// <summary>
        /// Humanizer pluralises the count, so 1 message gives "(1 item)" and 3 give "(3 items)".
        /// </summary>
        public string DisplayErrorItemsString => $"({"item".ToQuantity(PlaceOrderErrorMessages.Count)})";


        public ICommand ToggleErrorDetailsCommand
        {
            get { return new Command(() => { ToggleErrorDetails(); }); }
        }


        public bool HasCustomer => SelectedUser.User != null;


        /// <summary>
        /// Edit, document transfer and consumer sales order carts prefer the customer stored on the
        /// cart, falling back to the session customer; a new item view model is built on every
        /// read.
        /// </summary>
        public SelectedUserItemViewModel SelectedUser =>
            (IsEditMode || IsDocumentTransferAvailable || IsConsumerSalesOrderCart) ?
                SelectedUserItemViewModel.FromWpUser(this, _cart.GetCartCustomer(CartName) ?? Session.SelectedCustomer) :
                SelectedUserItemViewModel.FromWpUser(this, Session.SelectedCustomer);


        public ICommand ShowUserDetailsCommand
        {
            get { return new Command(() => { ShowUserDetails(); }); }
        }


        /// <summary>
        /// Switching customers is disabled while editing an order or in a document transfer cart.
        /// </summary>
        public ICommand SwitchUsersCommand => new Command(() => { SwitchUser(); },
            () => !IsEditMode && !IsDocumentTransferAvailable);


        private bool _canApplyDiscount;

        public bool CanApplyDiscount
        {
            get => _canApplyDiscount;
            private set
            {
                if (_canApplyDiscount == value)
                {
                    return;
                }

                _canApplyDiscount = value;
                RaisePropertyChanged(() => CanApplyDiscount);
            }
        }



        private IList<ProductLicenseTypeModel> _availableProductLicenses;

        public IList<ProductLicenseTypeModel> AvailableProductLicenses
        {
            get => _availableProductLicenses;
            set
            {
                if (Equals(AvailableProductLicenses, value))
                {
                    return;
                }

                _availableProductLicenses = value;
                RaisePropertyChanged(() => AvailableProductLicenses);
            }
        }


        private bool _isSelectedDeliveryAddressPressed;

        public bool IsSelectedDeliveryAddressPressed
        {
            get => _isSelectedDeliveryAddressPressed;
            set
            {
                if (_isSelectedDeliveryAddressPressed == value)
                {
                    return;
                }

                _isSelectedDeliveryAddressPressed = value;
                RaisePropertyChanged(() => IsSelectedDeliveryAddressPressed);
            }
        }


        public bool IsIncotermEnable => IsIncotermEnabled();


        private IncotermSelectionBarViewModel _incotermSelectionBarViewModelValue;

        public IncotermSelectionBarViewModel IncotermSelectionBarViewModel
        {
            get => _incotermSelectionBarViewModelValue;
            set
            {
                if (Equals(_incotermSelectionBarViewModelValue, value))
                {
                    return;
                }

                _incotermSelectionBarViewModelValue = value;
                RaisePropertyChanged(() => IncotermSelectionBarViewModel);
            }
        }


        private void DeleteSwipeEventFunction()
        {
            OnDeleteSwipeClosed?.Invoke();
        }


        public double GetPopupHeight => MinPopupHeight();


        /// <summary>
        /// Sets the cart's modes and permissions from settings and the parameter before subscribing
        /// to events; any exception goes to HandleException and the task still completes.
        /// </summary>
        public override Task Initialize()
        {
            try
            {
                ViewState = Enums.ViewState.Loading;
                // Marks the first appearance, which makes IsRebuildForced true on it.
                ViewAppearedCount = 1;
                SortingMethod = Settings.CloudSettings.SettingsCart.CartSortMode;
                // Sales return mode needs the exact name "SalesReturn"; CanEditPrice is read
                // afterwards, once the mode has re-raised CanViewPrice.
                IsSalesReturnMode = InitialParameter?.CartName == "SalesReturn";
                CurrencySymbol = Settings.CurrencySymbol;
                CanEditPrice = CanViewPrice && Session.CurrentUser.Can("edit_prices");
                InitializeDefaultIncoterm();

                if (IsSalesReturnMode)
                {
                    SalesReturnValidationMode = Settings.CloudSettings.Ordering.GetSalesReturnValidationMode();
                    IsSalesReturnDocumentBindingMode =
                        SalesReturnValidationMode == SalesReturnValidationMode.DocumentBinding;

                    // Prices are available in sales return for DocumentBinding, NoneWithPrice and
                    // Basic; None is the only mode without them.
                    IsPriceAvailableSalesReturn = (SalesReturnValidationMode == SalesReturnValidationMode.DocumentBinding ||
                                                    SalesReturnValidationMode == SalesReturnValidationMode.NoneWithPrice ||
                                                    SalesReturnValidationMode == SalesReturnValidationMode.Basic);

                    // Sales returns always show tax-inclusive prices and hide shipping progress,
                    // discounts, delivery date and terms.
                    ShouldShowShippingProgressBar = false;
                    ShouldDisplayPriceInclusiveOfTax = true;
                    CanApplyDiscount = false;
                    CanSelectDeliveryDate = false;
                    IsTermsConditionsSectionVisible = false;
                }
                else
                {
                    // The signature is enabled only when the Rep flag is true; a null setting
                    // counts as off.
                    IsSignatureEnabled = Settings.CloudSettings.Ordering.EnableUserSignature
                        ?.Rep ==
                                         true;

                    ShouldShowShippingProgressBar = Settings.ShouldShowShippingProgressBar;
                    ShouldDisplayPriceInclusiveOfTax = Settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax;
                    // Document discounts need permission and are off for minimum stock holding,
                    // redeem and submission carts.
                    CanApplyDiscount = !IsMinimumStockHoldingCart && Session.CurrentUser.Can("create_multi_document_discounts") &&
                                       !IsRedeemMode &&
                                       !IsSubmissionMode;
                    CanSelectDeliveryDate = Settings.CloudSettings.Ordering.EnableDeliveryDateSelect && !IsPickupMethodSelected;
                    IsTermsConditionsSectionVisible = Settings.CloudSettings?.Ordering?.PdfTemplate?.Sections?.Any() ==
                                                      true;

                    SelectedShippingMethodOption = _cart.GetCartShippingMethod(CartName);

                    if (UiUtils.IsSubmissionCart(this))
                    {
                        PointConguration = GetPointCongurationFromApi();
                    }
                }

                // The status name and whether it can change are both derived from the cart's
                // stored status slug.
                InitialCartStatusSlug = _cart.GetStatusSlug(CartName);
                CartStatus = _orderIntegrity.GetStatusName(InitialCartStatusSlug);
                CanChangeCartStatus = _workflowService.HasPossibleTransitionStatusSlugs(InitialCartStatusSlug);

                // Runs last inside the try, so an exception earlier in Initialize leaves the cart
                // without its message subscriptions.
                SubscribeToEvents();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return Task.CompletedTask;
        }


        /// <summary>
        /// Fetches the customer again in the background with no cached fallback, then updates
        /// Session, the cart customer and payment methods.
        /// </summary>
        public void RefreshLatestSelectedCustomerData()
        {
            if (SelectedUser.User is null)
            {
                return;
            }

            RunInBackground(async () =>
            {
                var selectedUser = await _userRepository.FetchAndCacheUserAsync(CurrentSupplier, SelectedUser.User.Id);
                Session.SetSelectedCustomer(selectedUser);
                _cart.UpdateCartCustomer(selectedUser, CartName);
                UpdatePaymentMethodAndMultiPaymentMethods();
            });
        }


        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            MessagingCenter.Subscribe<object>(this, "ShouldCloseViewsAfterPlacingOrder", async (sender) =>
                await Navigation.Close(this));

            MessagingCenter.Subscribe<object>(this, "CartReload", async (sender) => { await ReloadAsync(); });

            // The bool carries whether a rebuild is forced; the flags are set for the duration of
            // the catalog reload and reset in finally.
            MessagingCenter.Subscribe<object, bool>(this, "CartSelectedCustomerReload", (sender, isRebuildForced) =>
            {
                try
                {
                    RunInBackground(async () =>
                    {
                        try
                        {
                            IsLoading = true;
                            IsRebuildTriggered = isRebuildForced;

                            MessagingCenter.Send<object>(this, "CatalogReload");
                            await RaisePropertyChanged(() => SelectedUser);
                        }
                        finally
                        {
                            IsLoading = false;
                            IsRebuildTriggered = false;
                        }
                    });
                }
                catch
                {
                    IsLoading = false;
                    IsRebuildTriggered = false;
                }
            });
        }


        /// <summary>
        /// Each Unsubscribe uses the same generic arguments and message name as its Subscribe,
        /// which MessagingCenter needs to find the subscription.
        /// </summary>
        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();

            MessagingCenter.Unsubscribe<object>(this, "ShouldCloseViewsAfterPlacingOrder");
            MessagingCenter.Unsubscribe<object>(this, "CartReload");
            MessagingCenter.Unsubscribe<object, bool>(this, "CartSelectedCustomerReload");
        }
    }
}
