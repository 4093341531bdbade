namespace Alvevo.Arclight.Base.Core.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Alvevo.Arclight.Base.Core.Enums;
    using Alvevo.Arclight.Base.Core.ItemViewModels;
    using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
    using Alvevo.Arclight.Base.Core.Models.Alvevo;
    using Alvevo.Arclight.Base.Core.Models.WordPress;
    using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
    using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
    using Alvevo.Arclight.Base.Core.Repositories;
    using Alvevo.Arclight.Base.Core.Services;
    using Alvevo.Arclight.Base.Core.Services.Validators;
    using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
    using Humanizer;
    using MvvmCross.ViewModels;
    using ReactiveUI;
    using Xamarin.Forms;

    public partial class CartViewModel : BasePriceViewModel<CartParameter>, IAddToCartContainer, IPriceEditorConsumer
    {
        public delegate void DeleteSwipeClosed();

        public event DeleteSwipeClosed OnDeleteSwipeClosed;

        /// <summary>
        /// Hides the base Mode with the one passed in the navigation parameter, so it is fixed for
        /// the lifetime of this view model.
        /// </summary>
        public new Mode Mode => InitialParameter.Mode;

        /// <summary>
        /// Throws if CartName is null. Carts whose name contains "take_count_take_order" show no
        /// summary.
        /// </summary>
        public bool HasSummary => !CartName.Contains("take_count_take_order");

        private string gqe;
        public string FromBranch
        {
            get => gqe;
            set
            {
                // Ordinal comparison avoids raising notifications when the same branch text is set
                // again. HasFromBranch is raised before FromBranch so bindings on both see the new
                // value.
                if (string.Equals(gqe, value, StringComparison.Ordinal))
                {
                    return;
                }

                gqe = value;
                RaisePropertyChanged(() => HasFromBranch);
                RaisePropertyChanged(() => FromBranch);
            }
        }

        private string gqf;
        public string ToBranch
        {
            get => gqf;
            set
            {
                if (string.Equals(gqf, value, StringComparison.Ordinal))
                {
                    return;
                }

                gqf = value;
                RaisePropertyChanged(() => HasToBranch);
                RaisePropertyChanged(() => ToBranch);
            }
        }

        /// <summary>
        /// Null and empty both count as no branch. Whitespace counts as a branch, unlike
        /// HasCreatedBy.
        /// </summary>
        public bool HasFromBranch => !string.IsNullOrEmpty(FromBranch);

        public bool HasToBranch => !string.IsNullOrEmpty(ToBranch);

        private string gqg;
        public string CreatedBy
        {
            get => gqg;
            set
            {
                if (string.Equals(gqg, value, StringComparison.Ordinal))
                {
                    return;
                }

                gqg = value;
                RaisePropertyChanged(() => HasCreatedBy);
                RaisePropertyChanged(() => CreatedBy);
            }
        }

        /// <summary>
        /// Whitespace-only creator names are treated as absent.
        /// </summary>
        public bool HasCreatedBy => !string.IsNullOrWhiteSpace(CreatedBy);

        private IList<WpSmFeeMethod> gqh;
        public IList<WpSmFeeMethod> InsuranceLines
        {
            get => gqh;
            set
            {
                // Reference equality for lists: assigning a new list with the same contents still
                // raises every dependent notification below.
                if (Equals(InsuranceLines, value))
                {
                    return;
                }

                gqh = value;
                // Every value derived from the insurance total is re-raised, including the
                // commands, so their CanExecute is re-evaluated.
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
        /// A null list gives zero. An empty list also sums to zero, e.g. lines of 5.00 and 2.50
        /// give 7.50.
        /// </summary>
        public decimal InsuranceFee => InsuranceLines?.Sum(x => x.Cost ?? decimal.Zero) ?? decimal.Zero;

        public bool HasInsuranceLines => InsuranceLines != null && InsuranceLines.Any();

        /// <summary>
        /// The insurance row can show even when the setting is off, as long as insurance lines
        /// already exist. It never shows when prices cannot be viewed.
        /// </summary>
        public bool InsuranceFeeVisible =>
            CanViewPrice && (Settings.CloudSettings.Ordering.EnableInsuranceFee || HasInsuranceLines);

        public ICommand GoToTermsAndConditions
        {
            // A new Command is built on every get. Raising a notification for a command property
            // therefore hands the view a fresh instance whose CanExecute is evaluated again.
            get { return new Command(async () => { await GoToTermsAndConditionsAsync(); }); }
        }

        private WpCloudPdfTemplate gqd;
        public WpCloudPdfTemplate SelectedTermsConditions
        {
            get => gqd;
            set
            {
                if (Equals(gqd, value))
                {
                    return;
                }

                gqd = value;
                RaisePropertyChanged(() => HasTermsConditions);
                RaisePropertyChanged(() => SelectedTermConditionsCount);
                RaisePropertyChanged(() => TermsAndConditionsText);
                RaisePropertyChanged(() => SelectedTermsConditions);
            }
        }

        private bool gqn;
        public bool CanEditPrice
        {
            get => gqn;
            private set
            {
                if (gqn == value)
                {
                    return;
                }

                gqn = value;
                RaisePropertyChanged(() => CanEditPrice);
            }
        }

        public ICommand EditShippingFeeCommand
        {
            get
            {
                return new Command(async () =>
                    {
                        // Shipping fee editing needs a customer and the CanEditShippingFee flag.
                        // Insurance editing below only needs a customer.
                        await EditShippingOrInsuranceFeeCommandAsync(FeeLinesType.Shipping);
                    }, () => HasCustomer && CanEditShippingFee);
            }
        }

        public ICommand EditInsuranceFeeCommand
        {
            get { return new Command(async () => { await EditShippingOrInsuranceFeeCommandAsync(FeeLinesType.Insurance); }, () => HasCustomer); }
        }

        private IList<PersonalizedProduct> gqi;
        public IList<PersonalizedProduct> MixedSkuVolumePricingRules
        {
            get => gqi;
            set
            {
                if (Equals(MixedSkuVolumePricingRules, value))
                {
                    return;
                }

                gqi = value;
                RaisePropertyChanged(() => UpdateMixedGroupCartItemsPriceCommand);
                RaisePropertyChanged(() => MixedSkuVolumePricingRules);
            }
        }

        private IList<int> gqj;
        public IList<int> MixedGroupTagIds
        {
            get => gqj;
            set
            {
                if (Equals(MixedGroupTagIds, value))
                {
                    return;
                }

                gqj = value;
                RaisePropertyChanged(() => UpdateMixedGroupCartItemsPriceCommand);
                RaisePropertyChanged(() => MixedGroupTagIds);
            }
        }

        public ICommand UpdateMixedGroupCartItemsPriceCommand
        {
            get { return new Command<CartItemViewModel>(item => { UpdateMixedGroupCartItemsPrice(item); }); }
        }

        public ICommand UpdateSameSKUCartItemsPriceCommand
        {
            get { return new Command(() => UpdateSameSKUCartItemsPriceAsync()); }
        }

        /// <summary>
        /// Fails on either validator results or place-order messages, so clearing only one source
        /// keeps the screen in the failing state.
        /// </summary>
        public bool IsValidationFailing =>
            ValidationResult.IsFailed || PlaceOrderErrorMessages.Any();

        private bool gqk;
        public bool IsUserFetchedOnceToDoValidation
        {
            get => gqk;
            set
            {
                if (gqk == value)
                {
                    return;
                }

                gqk = value;
                RaisePropertyChanged(() => IsUserFetchedOnceToDoValidation);
            }
        }

        /// <summary>
        /// Quotations need both a rep user and the cloud setting.
        /// </summary>
        private bool CanCreateQuotations => AppConfiguration.IsRep
                                            && Settings.CloudSettings.Ordering.EnableQuotationCreate;

        private AggregatedValidatorResult gql;
        public AggregatedValidatorResult ValidationResult
        {
            get => gql;
            set
            {
                if (Equals(gql, value))
                {
                    return;
                }

                gql = value;
                RaisePropertyChanged(() => UpdateMixedGroupCartItemsPriceCommand);
                RaisePropertyChanged(() => IsValidationFailing);
                RaisePropertyChanged(() => CanProceed);
                RaisePropertyChanged(() => SouldShowProceedMessage);
                RaisePropertyChanged(() => ConfirmCommand);
                RaisePropertyChanged(() => ValidationResult);
            }
        }

        private ObservableCollection<string> gqm;
        public ObservableCollection<string> PlaceOrderErrorMessages
        {
            get => gqm;
            set
            {
                if (Equals(PlaceOrderErrorMessages, value))
                {
                    return;
                }

                gqm = value;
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
        /// Pluralises with Humanizer, e.g. 3 messages give "(3 items)" and 1 gives "(1 item)".
        /// Throws if PlaceOrderErrorMessages is null.
        /// </summary>
        public string DisplayErrorItemsString => $"({"item".ToQuantity(PlaceOrderErrorMessages.Count)})";

        public ICommand ToggleErrorDetailsCommand
        {
            get { return new Command(() => { ToggleErrorDetails(); }); }
        }

        /// <summary>
        /// SelectedUser is rebuilt on every access, so this reads the current cart or session
        /// customer.
        /// </summary>
        public bool HasCustomer => SelectedUser.User != null;

        /// <summary>
        /// In edit, document-transfer and consumer sales-order carts, the customer stored on the
        /// cart wins and the session customer is the fallback. Otherwise the session customer is
        /// used, and it is removable only when the app is not direct or white label.
        /// </summary>
        public SelectedUserItemViewModel SelectedUser =>
            (IsEditMode || IsDocumentTransferAvailable || IsConsumerSalesOrderCart) ?
                SelectedUserItemViewModel.FromWpUser(this, _cart.GetCartCustomer(CartName) ?? Session.SelectedCustomer) :
                SelectedUserItemViewModel.FromWpUser(this, Session.SelectedCustomer);

        public ICommand ShowUserDetailsCommand
        {
            get { return new Command(() => { ShowUserDetails(); }); }
        }

        public ICommand SwitchUsersCommand => new Command(() => { SwitchUser(); },
            () => !IsEditMode || !IsDocumentTransferAvailable);

        private bool gqo;
        public bool CanApplyDiscount
        {
            get => gqo;
            private set
            {
                if (gqo == value)
                {
                    return;
                }

                gqo = value;
                RaisePropertyChanged(() => CanApplyDiscount);
            }
        }


        private IList<ProductLicenseTypeModel> gqp;
        public IList<ProductLicenseTypeModel> AvailableProductLicenses
        {
            get => gqp;
            set
            {
                if (Equals(AvailableProductLicenses, value))
                {
                    return;
                }

                gqp = value;
                RaisePropertyChanged(() => AvailableProductLicenses);
            }
        }

        private bool gqq;
        public bool IsSelectedDeliveryAddressPressed
        {
            get => gqq;
            set
            {
                if (gqq == value)
                {
                    return;
                }

                gqq = value;
                RaisePropertyChanged(() => IsSelectedDeliveryAddressPressed);
            }
        }

        public bool IsIncotermEnable => IsIncotermEnabled();

        private IncotermSelectionBarViewModel gqr;
        public IncotermSelectionBarViewModel IncotermSelectionBarViewModel
        {
            get => gqr;
            set
            {
                if (Equals(gqr, value))
                {
                    return;
                }

                gqr = value;
                RaisePropertyChanged(() => IncotermSelectionBarViewModel);
            }
        }

        private void DeleteSwipeEventFunction()
        {
            OnDeleteSwipeClosed?.Invoke();
        }

        public double GetPopupHeight => MinPopupHeight();

        public override Task Initialize()
        {
            try
            {
                // Loading state is set first so the view shows a spinner while the synchronous
                // setup below runs.
                ViewState = Enums.ViewState.Loading;
                ViewAppearedCount = 1;
                SortingMethod = Settings.CloudSettings.SettingsCart.CartSortMode;
                // Sales-return mode is chosen only by the exact cart name "SalesReturn". A null
                // parameter gives false here, but the Mode property would still throw.
                IsSalesReturnMode = InitialParameter?.CartName == "SalesReturn";
                CurrencySymbol = Settings.CurrencySymbol;
                // Editing prices also requires the user to be able to view them.
                CanEditPrice = CanViewPrice && Session.CurrentUser.Can("edit_prices");
                InitializeDefaultIncoterm();

                if (IsSalesReturnMode)
                {
                    SalesReturnValidationMode = Settings.CloudSettings.Ordering.GetSalesReturnValidationMode();
                    IsSalesReturnDocumentBindingMode =
                        SalesReturnValidationMode == SalesReturnValidationMode.DocumentBinding;

                    // Prices are shown for returns in every validation mode except those not
                    // listed here.
                    IsPriceAvailableSalesReturn = (SalesReturnValidationMode == SalesReturnValidationMode.DocumentBinding ||
                                                    SalesReturnValidationMode == SalesReturnValidationMode.NoneWithPrice ||
                                                    SalesReturnValidationMode == SalesReturnValidationMode.Basic);

                    // Return carts never take discounts, delivery dates, terms sections or the
                    // shipping progress bar, and always show tax-inclusive prices.
                    ShouldShowShippingProgressBar = false;
                    ShouldDisplayPriceInclusiveOfTax = true;
                    CanApplyDiscount = false;
                    CanSelectDeliveryDate = false;
                    IsTermsConditionsSectionVisible = false;
                }
                else
                {
                    // The signature is enabled only when the Rep flag is explicitly true. A null
                    // setting counts as disabled.
                    IsSignatureEnabled = Settings.CloudSettings.Ordering.EnableUserSignature
                        ?.Rep ==
                                         true;

                    ShouldShowShippingProgressBar = Settings.ShouldShowShippingProgressBar;
                    ShouldDisplayPriceInclusiveOfTax = Settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax;
                    // Multi-document discounts are excluded for minimum-stock, redeem and
                    // submission carts even when the user has the permission.
                    CanApplyDiscount = !IsMinimumStockHoldingCart && Session.CurrentUser.Can("create_multi_document_discounts") &&
                                       !IsRedeemMode &&
                                       !IsSubmissionMode;
                    // No delivery date is offered when pickup is the selected method.
                    CanSelectDeliveryDate = Settings.CloudSettings.Ordering.EnableDeliveryDateSelect && !IsPickupMethodSelected;
                    // The section is hidden when any link in the settings chain is null or the
                    // list is empty.
                    IsTermsConditionsSectionVisible = Settings.CloudSettings?.Ordering?.PdfTemplate?.Sections?.Any() ==
                                                      true;

                    SelectedShippingMethodOption = _cart.GetCartShippingMethod(CartName);

                    if (UiUtils.IsSubmissionCart(this))
                    {
                        PointConguration = GetPointCongurationFromApi();
                    }
                }

                // Status is read after the mode branch for both kinds of cart, and it drives
                // whether any workflow transition is offered.
                InitialCartStatusSlug = _cart.GetStatusSlug(CartName);
                CartStatus = _orderIntegrity.GetStatusName(InitialCartStatusSlug);
                CanChangeCartStatus = _workflowService.HasPossibleTransitionStatusSlugs(InitialCartStatusSlug);

                // Subscribing happens last, so a reload message cannot arrive before the fields
                // above are set. If an exception occurs earlier, the subscriptions are skipped.
                SubscribeToEvents();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return Task.CompletedTask;
        }

        public void RefreshLatestSelectedCustomerData()
        {
            if (SelectedUser.User is null)
            {
                return;
            }

            // The customer is refetched off the UI thread. The session, cart metadata and payment
            // methods are then updated in that order, so payment methods see the fresh customer.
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

            // This handler is registered by key on this instance, and UnsubscribeFromEvents must
            // remove the same keys and generic signatures.
            MessagingCenter.Subscribe<object>(this, "CartReload", async (sender) => { await ReloadAsync(); });

            MessagingCenter.Subscribe<object, bool>(this, "CartSelectedCustomerReload", (sender, isRebuildForced) =>
            {
                try
                {
                    RunInBackground(async () =>
                    {
                        IsLoading = true;
                        // The rebuild flag is only true while the catalog reload message is sent
                        // and SelectedUser is re-raised.
                        IsRebuildTriggered = isRebuildForced;

                        MessagingCenter.Send<object>(this, "CatalogReload");
                        await RaisePropertyChanged(() => SelectedUser);

                        IsRebuildTriggered = false;
                    });
                }
                catch
                {
                    IsLoading = false;
                    IsRebuildTriggered = false;
                }
            });
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();

            MessagingCenter.Unsubscribe<object>(this, "ShouldCloseViewsAfterPlacingOrder");
            MessagingCenter.Unsubscribe<object>(this, "CartReload");
            MessagingCenter.Unsubscribe<object, bool>(this, "CartSelectedCustomerReload");
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Preparation runs only on the first appearance, and later appearances only run the
            // base logic.
            if (HasViewAppeared)
            {
                return;
            }

            HasViewAppeared = true;

            RunInBackground(async () =>
            {
                try
                {
                    await PrepareCartAsync();

                    if (IsSalesReturnMode)
                    {
                        // Return carts use their own item change subscription, so the two kinds
                        // are never both attached.
                        SubscribeToChangesToItemsSalesReturn();
                    }
                    else
                    {
                        SubscribeToChangesToItems();
                    }

                    // The count is bumped only after a successful preparation. It starts at 1 in
                    // Initialize.
                    ViewAppearedCount += 1;
                }
                catch (Exception ex)
                {
                    await HandleExceptionAsync(ex);
                }

                GC.Collect();
            });
        }
    }
}
