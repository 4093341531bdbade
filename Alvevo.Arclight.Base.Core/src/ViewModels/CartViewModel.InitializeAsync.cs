/*
 * Initializes the cart screen by loading the stored cart named by CartName and wiring it to the
 * view model in one of two modes. Both modes first refresh invoices, customer data, stock and
 * product licenses and read the cart's document type. Sales-return mode then settles the document
 * type or initial status, rebuilds return lines and totals, and subscribes to delivery, re-sync,
 * discount and document-form changes. Otherwise the method sets up document type, customer, items,
 * payments, delivery, add-ons, coupons, shipping and insurance, then recomputes totals before
 * subscribing to its own change sources. Both paths finish by assigning delivery addresses,
 * watching add-on text and saving the cart as the last one used.
 */
using LiteDB;

using MvvmCross.Commands;

using MvvmCross.Navigation;

using Newtonsoft.Json;

using ReactiveUI;

using Refit;

using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;

using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ESCPOS_NET.Utilities;
using DynamicData.Kernel;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class CartViewModel : BasePriceViewModel<CartParameter>, IAddToCartContainer, IPriceEditorConsumer
    {
        #region Overridden Methods
        /// <summary>
        /// Runs the whole initialization as one RunSafe call and passes skipProgressBar through to
        /// it; the returned task is the one RunSafe produces.
        /// </summary>
        public Task InitializeAsync(bool skipProgressBar = false)
        {
            return RunSafe(async () =>
            {
                // The cart name is read once into a local, so every cart update below, including
                // those made later by the subscriptions, targets the name seen at initialization.
                var cartName = CartName;
                // A restored order always sets ShouldPreventInitialize. Otherwise it is recomputed
                // only when a user is selected and unchanged: it becomes true if any line of the
                // locally stored cart has no matching product, and it stays false when none do.
                ShouldPreventInitialize = InitialParameter.IsFromRestoreOrder;
                if (!ShouldPreventInitialize && SelectedUser.User != null && !IsSelectedUserChanged)
                {
                    var posCart = _cart.GetCartFromLocalDatabase(CartName);

                    ShouldPreventInitialize = posCart.Items.Any(_ => _.IsNoProductMatched());
                }

                // Runs before either branch, so both modes start from freshly fetched invoices and
                // customer data; some paths below fetch invoices again after changing the cart's
                // customer.
                FetchAndCacheOutstandingInvoicesForSelectedUser();
                RefreshLatestSelectedCustomerData();

                // Both awaits finish before the document type is read, so stock and licenses are
                // current for everything that follows.
                await UpdateStockQuantityAsync();
                await InitializeAvailableProductLicensesAsync();
                SelectedDocumentType = _cart.GetCartDocumentType(cartName);

                if (IsSalesReturnMode)
                {
                    // If the sales-return initial status from cloud settings is one of the
                    // credit-note-related slugs, the cart is forced to the "Credit Note" document
                    // type and the property is re-read. Any other status is applied to the cart as
                    // its initial order status instead.
                    if (WpOrderStatuses.SalesReturnCreditNoteRelatedStatusSlugs.Contains
                        (
                            Settings.CloudSettings.Ordering.GetSalesReturnInitialOrderStatus()
                        ))
                    {
                        _cart.UpdateCartDocumentType("Credit Note", cartName);
                        SelectedDocumentType = _cart.GetCartDocumentType(cartName);
                    }
                    else
                    {
                        _cart.SetInitialOrderStatus(cartName);
                    }

                    // The document type selector is hidden because the branch above has already
                    // fixed the type or status.
                    ShouldShowDocumentType = false;
                    UpdatePaymentMethodAndMultiPaymentMethods();

                    // Outside edit mode, the currently selected user is written into the cart as
                    // its customer, after its invoices are refreshed.
                    if (!IsEditMode)
                    {
                        FetchAndCacheOutstandingInvoicesForSelectedUser();
                        _cart.UpdateCartCustomer(SelectedUser.User, cartName);
                    }

                    InitializeForToLocations();

                    UpdateItemsSalesReturn(true);
                    UpdateAllCartLineItemsInformation();

                    InitializeDeliveryAddress();

                    // The status slug is read from the cart here, after the status may have been
                    // set above, so add-ons are built for the cart's current status rather than an
                    // initial one.
                    var cartStatusSlug = _cart.GetStatusSlug(cartName);
                    CheckoutAddOns = _checkoutAddonService.InitializeForCart
                    (
                        cartName,
                        cartStatusSlug,
                        SelectedDocumentType
                    );
                    HasCheckoutAddOns = CheckoutAddOns.Any();

                    SaveCheckoutAddonThenValidateOrderViaApi();

                    UpdateCartUiState();

                    // Sales-return totals are calculated only when prices are available for the
                    // return.
                    if (IsPriceAvailableSalesReturn)
                    {
                        CalculateTotalSalesReturn();
                    }

                    #region Property Changed Events
                    // Each subscription below listens to one PropertyChanged source and passes on
                    // only the named property. This one copies the delivery location's validity
                    // into the stored cart.
                    Observable
                        .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>
                        (
                            eventHandler => _isSelectedDeliveryLocationValid.PropertyChanged += eventHandler,
                            eventHandler => _isSelectedDeliveryLocationValid.PropertyChanged -= eventHandler
                        )
                        .Where
                        (
                            eventPattern => eventPattern.EventArgs.PropertyName == nameof(_isSelectedDeliveryLocationValid.IsValid)
                        )
                        .Subscribe
                        (
                            eventPattern =>
                            {
                                _cart.UpdateCartDeliveryLocationValidity(_isSelectedDeliveryLocationValid.IsValid, cartName);
                            }
                        );
                    // On the same validity event, _isDeliveryAddressValidated becomes the result
                    // of IsDeliveryMethodCouriered == false, evaluated when the event fires rather
                    // than at initialization.
                    Observable
                        .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>
                        (
                            eventHandler => _isSelectedDeliveryLocationValid.PropertyChanged += eventHandler,
                            eventHandler => _isSelectedDeliveryLocationValid.PropertyChanged -= eventHandler
                        )
                        .Where
                        (
                            eventPattern => eventPattern.EventArgs.PropertyName == nameof(_isSelectedDeliveryLocationValid.IsValid)
                        )
                        .Subscribe
                        (
                            _ => _isDeliveryAddressValidated = IsDeliveryMethodCouriered == false
                        );

                    // When a re-sync asks for recalculation, the return lines are updated with
                    // only the basic jobs; the price editor, discount editor and volume promotion
                    // steps are skipped.
                    Observable
                        .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>
                        (
                            eventHandler => _shouldReSyncCartAsSalesReturn.PropertyChanged += eventHandler,
                            eventHandler => _shouldReSyncCartAsSalesReturn.PropertyChanged -= eventHandler
                        )
                        .Where
                        (
                            eventPattern => eventPattern.EventArgs.PropertyName == nameof(_shouldReSyncCartAsSalesReturn.ShouldRecalculateAfterSync)
                        )
                        .Subscribe
                        (
                            _ => UpdateItemsSalesReturn(
                                onlyPerformBasicJobs: true,
                                handleUpdatePriceEditor: false,
                                handleUpdateDiscountEditor: false,
                                handleUpdateVolumePromotion: false
                            )
                        );

                    // Changes to the order line discounts in the discount editor trigger the
                    // sales-return discount handler.
                    Observable
                        .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>
                        (
                            eventHandler => _discountEditorVM.PropertyChanged += eventHandler,
                            eventHandler => _discountEditorVM.PropertyChanged -= eventHandler
                        )
                        .Where
                        (
                            eventPattern => eventPattern.EventArgs.PropertyName == nameof(_discountEditorVM.OrderLineDiscounts)
                        )
                        .Subscribe
                        (
                            _ => HandleOnDiscountUpdateSalesReturn()
                        );

                    // When the document form reports HasChanges, its contents are written into the
                    // cart's document info.
                    Observable
                            .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>
                            (
                                eventHandler => _transactionDocumentFormViewModel.PropertyChanged += eventHandler,
                            eventHandler => _transactionDocumentFormViewModel.PropertyChanged -= eventHandler
                            )
                            .Where
                            (
                                eventPattern => eventPattern.EventArgs.PropertyName == nameof(_transactionDocumentFormViewModel.HasChanges)
                            )
                            .Subscribe
                            (
                                _ => _cart.UpdateDocumentInfo(cartName, _transactionDocumentFormViewModel)
                            );
                    #endregion Property Changed Events
                }
                else
                {
                    // The document type can be chosen only on a plain new cart; edit, redeem and
                    // submission modes hide the selector.
                    if (!IsEditMode
                        && !IsRedeemMode
                        && !IsSubmissionMode)
                    {
                        InitializeDocumentTypeSelection();
                    }
                    else
                    {
                        ShouldShowDocumentType = false;
                    }

                    // This is the customer stored in the cart, which may differ from the currently
                    // selected user.
                    var selectedCustomer = _cart.GetCartCustomer(cartName);
                    // In edit mode the cart's own customer is kept: its product-license data is
                    // annotated first and then made the session's selected customer.
                    if (IsEditMode)
                    {
                        await AnnotateEditModeCustomerProductLicensesDataAsync(selectedCustomer);

                        Session.SetSelectedCustomer(selectedCustomer);
                    }

                    // Outside edit mode, the cart's customer is replaced only when the selected
                    // user's Id differs from it. The comparison is null-safe, so no selected user
                    // and no stored customer count as equal and nothing is replaced.
                    if (!IsEditMode
                        && SelectedUser.User?.Id != selectedCustomer?.Id)
                    {
                        FetchAndCacheOutstandingInvoicesForSelectedUser();
                        _cart.UpdateCartCustomer(SelectedUser.User, cartName, true);
                    }

                    // The flag defaults to false if the settings, site or mobile customization
                    // object is missing.
                    var isBelreVelCustomizationEnabled = Settings.CloudSettings?.Site?.MobileCustomization?.IsBelreVelCustomizationEnabled ?? false;
                    UpdateItems(IsRebuildForced, true, isBelreVelCustomizationEnabled);
                    UpdateAllCartLineItemsInformation();

                    #region Multi Payment Methods
                    // Multi-payment methods are initialized before the payment method update that
                    // follows.
                    InitializeMultiPaymentMethods();
                    UpdatePaymentMethodAndMultiPaymentMethods();
                    #endregion Multi Payment Methods

                    InitializeDeliveryAddress();

                    // Unlike sales-return mode, add-ons here are built from InitialCartStatusSlug
                    // rather than a status read back from the cart.
                    CheckoutAddOns = _checkoutAddonService.InitializeForCart(cartName, InitialCartStatusSlug, SelectedDocumentType);
                    HasCheckoutAddOns = CheckoutAddOns.Any();

                    InitializePdfTemplateSelectedTermsConditions();
                    InitializePreferredDeliveryDate();

                    #region For HasCustomer
                    // Shipping insurance details are refreshed only when the cart has a customer;
                    // mixed-group volume pricing is initialized either way.
                    if (HasCustomer)
                    {
                        await UpdateShippingInsuranceRelatedDetailsAsync();
                    }

                    InitializeMixedGroupVolumePricing();
                    #endregion

                    InitializeDiscountItems();

                    #region Cart Coupons
                    // Applied coupons and their deduction amount are set up only when coupons are
                    // enabled.
                    if (IsCouponEnabled)
                    {
                        InitializeAppliedCouponsAsync();
                        CalculateCouponsDeductionAmount();
                    }
                    #endregion Cart Coupons

                    // The shipping steps run in sequence: cart shipping lines are refreshed, the
                    // progress UI is updated with false, and shipping and insurance details are
                    // saved to the cart. Only then are the selected lines updated and the
                    // insurance lines read back from the cart.
                    await UpdateCartShippingLinesAsync();
                    UpdateShippingMethodProgressUi(false);
                    await SaveAllShippingAndInsuranceRelatedDetailsToCartAsync();
                    await UpdateSelectedShippingLinesAsync();
                    InsuranceLines = _cart.GetInsuranceLines(cartName);

                    // The total after discount and the payment needed and exceeded amounts are
                    // computed after all shipping, coupon and discount setup above.
                    UpdateTotalAfterDiscount();
                    CalculatePaymentNeededToPayAndExceededAmount();

                    SaveCheckoutAddonThenValidateOrderViaApi();

                    UpdateCartUiState();

                    // Bindings are notified of the rounding adjustment only once the totals above
                    // are in place.
                    await RaisePropertyChanged(() => HasRoundingAdjustment);

                    #region Property Changed Events
                    // The subscription-mode and GST handlers cast the event arguments to
                    // ValueEventArgs<bool>. The _history source must therefore raise these
                    // properties with that type, or the cast throws inside the subscription.
                    Observable
                        .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>
                        (
                            eventHandler => _history.PropertyChanged += eventHandler,
                            eventHandler => _history.PropertyChanged -= eventHandler
                        )
                        .Where
                        (
                            eventPattern => eventPattern.EventArgs.PropertyName == nameof(_history.IsPendingSubscriptionModeEnabled)
                        )
                        .Subscribe
                        (
                            eventPattern => _onCartSubscriptionModeToggled((ValueEventArgs<bool>)eventPattern.EventArgs)
                        );
                    Observable
                        .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>
                        (
                            eventHandler => _history.PropertyChanged += eventHandler,
                            eventHandler => _history.PropertyChanged -= eventHandler
                        )
                        .Where
                        (
                            eventPattern => eventPattern.EventArgs.PropertyName == nameof(_history.IsGstInclusive)
                        )
                        .Subscribe
                        (
                            eventPattern => _onCartGstInclusiveToggled((ValueEventArgs<bool>)eventPattern.EventArgs)
                        );

                    // Form-state changes are passed on as ValueEventArgs<CartFormState>; the same
                    // casting rule applies.
                    Observable
                        .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>
                        (
                            eventHandler => _cartFormState.PropertyChanged += eventHandler,
                            eventHandler => _cartFormState.PropertyChanged -= eventHandler
                        )
                        .Where
                        (
                            eventPattern => eventPattern.EventArgs.PropertyName == nameof(_cartFormState.Item)
                        )
                        .Subscribe
                        (
                            eventPattern => _onCartFormStateChanged((ValueEventArgs<CartFormState>)eventPattern.EventArgs)
                        );

                    // The cart-parameter handler receives the whole event pattern, not cast
                    // arguments.
                    Observable
                        .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>
                        (
                            eventHandler => _cartParameter.PropertyChanged += eventHandler,
                            eventHandler => _cartParameter.PropertyChanged -= eventHandler
                        )
                        .Where
                        (
                            eventPattern => eventPattern.EventArgs.PropertyName == nameof(_cartParameter.Item)
                        )
                        .Subscribe
                        (
                            eventPattern => _onCartParametersChanged(eventPattern)
                        );
                    // Toggling pickup as the delivery method passes its checked state as
                    // ValueEventArgs<bool>.
                    Observable
                        .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>
                        (
                            eventHandler => _isDeliveryMethodPickUp.PropertyChanged += eventHandler,
                            eventHandler => _isDeliveryMethodPickUp.PropertyChanged -= eventHandler
                        )
                        .Where
                        (
                            eventPattern => eventPattern.EventArgs.PropertyName == nameof(_isDeliveryMethodPickUp.IsChecked)
                        )
                        .Subscribe
                        (
                            eventPattern => _onIsDeliveryMethodPickupChanged((ValueEventArgs<bool>)eventPattern.EventArgs)
                        );

                    // Each JobTrigger change recomputes the payment needed and exceeded amounts.
                    Observable
                        .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>
                        (
                            eventHandler => _paymentNeededRequestViewModel.PropertyChanged += eventHandler,
                            eventHandler => _paymentNeededRequestViewModel.PropertyChanged -= eventHandler
                        )
                        .Where
                        (
                            eventPattern => eventPattern.EventArgs.PropertyName == nameof(_paymentNeededRequestViewModel.JobTrigger)
                        )
                        .Subscribe
                        (
                            eventPattern => CalculatePaymentNeededToPayAndExceededAmount()
                        );

                    Observable
                        .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>
                        (
                            eventHandler => _transactionDocumentFormViewModel.PropertyChanged += eventHandler,
                            eventHandler => _transactionDocumentFormViewModel.PropertyChanged -= eventHandler
                        )
                        .Where
                        (
                            eventPattern => eventPattern.EventArgs.PropertyName == nameof(_transactionDocumentFormViewModel.HasChanges)
                        )
                        .Subscribe
                        (
                            eventPattern => _cart.UpdateDocumentInfo(cartName, _transactionDocumentFormViewModel)
                        );
                    #endregion Property Changed Events
                }

                // Runs for both modes, after the cart customer may have been replaced above.
                AssignCurrentSelectedUserDeliveryAddresses();

                if (HasCheckoutAddOns)
                {
                    // WhenAnyValue emits each add-on's current Dto.Text on subscription and again
                    // on every change. With three add-ons, _onCheckoutAddonsChanged therefore runs
                    // three times right away, then once per text edit.
                    CheckoutAddOns.ToObservable()
                        .SelectMany
                        (
                            checkoutAddonVm => checkoutAddonVm.FormState.WhenAnyValue(_ => _.Dto.Text)
                        )
                        .Subscribe
                        (
                            _ => _onCheckoutAddonsChanged()
                        );
                }

                // Called with the final SelectedDocumentType, which may have been changed to a
                // credit note above.
                GetFromBranch(SelectedDocumentType, false);

                // The last-cart save uses CartName as read at this point, not the local captured
                // at the start.
                _cart.SaveLastCartToLocalDataBase(CartName);
            }, skipProgressBar);
        }
        #endregion Overridden Methods
    }
}
