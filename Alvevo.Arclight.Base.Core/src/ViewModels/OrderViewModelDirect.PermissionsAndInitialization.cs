/*
 * Sets up the order detail view: Initialize copies prices, fees, delivery, driver and payment data
 * from the order in InitialParameter into view-model properties. Outside confirmation mode it then
 * starts a background task. That task works out the status-change and role-based edit permissions,
 * fetches products, branches and order notes, and rebuilds the line items. The permission
 * properties combine custom order statuses, user capabilities and workflow constraints. Their
 * setters raise change notifications for the flags that depend on them, so bound views refresh.
 * Line items are built from non-child lines, sorted by the cart sort mode and assigned on the
 * foreground thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Comparers;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Humanizer;
using Xamarin.Forms;

#nullable enable
namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class OrderViewModelDirect : OrderViewModel, IAddToCartContainer, ICongratulationPageConsumer
    {
        #region Public Properties

        /// <summary>
        /// A new Command is created on every read of this property, and it awaits the payment page
        /// navigation inside its delegate.
        /// </summary>
        public ICommand GoToPaymentPageCommand 
            => new Command(async () => await GoToPaymentPageAsync());

        #region Items and Pricing

        public ICommand PostDocumentSelectionCommand 
                 => new Command<PostDocumentTypeSelectionItemViewModel>(item 
                     => PostDocumentSelection(item));
        public ICommand ShowPostDocumentCommand => new Command(ShowPostDocument);
        /// <summary>
        /// Initialize assigns this only when the view is opened in PaymentView mode.
        /// </summary>
        private ObservableCollection<EarlyPaymentDiscountItemViewModel>? _earlyPaymentDiscountItems;
        public ObservableCollection<EarlyPaymentDiscountItemViewModel>? EarlyPaymentDiscountItems
        {
            get => _earlyPaymentDiscountItems;
            set
            {
                // Equals on collections compares references, so assigning a different collection
                // with the same items still raises the notifications below.
                if (Equals(EarlyPaymentDiscountItems, value)) return;
                
                _earlyPaymentDiscountItems = value;
                
                // The three derived properties read this collection, so views are told to re-read
                // them whenever the collection is replaced.
                RaisePropertyChanged(nameof(HasEarlyPaymentDiscount));
                RaisePropertyChanged(nameof(SelectedEarlyPaymentDiscountItem));
                RaisePropertyChanged(nameof(HasAppliedEarlyPaymendDiscount));
                RaisePropertyChanged(nameof(EarlyPaymentDiscountItems));
            }
        }
        private bool _isEarlyPaymentDiscountVisible;
        
        public bool IsEarlyPaymentDiscountVisible
        {
            get => _isEarlyPaymentDiscountVisible;
            set
            {
                if (_isEarlyPaymentDiscountVisible == value)
                    return;

                _isEarlyPaymentDiscountVisible = value;

                // IsCustomerDetailsVisible is notified alongside this flag so views re-read it
                // when the discount picker opens or closes.
                RaisePropertyChanged(nameof(IsCustomerDetailsVisible));;
                RaisePropertyChanged(nameof(IsEarlyPaymentDiscountVisible));;
            }
        }
        
        public bool HasEarlyPaymentDiscount => EarlyPaymentDiscountItems.Any();
        /// <summary>
        /// The applied discount is the first item flagged IsApplied; with none applied it is null,
        /// which makes HasAppliedEarlyPaymendDiscount false.
        /// </summary>
        public EarlyPaymentDiscountItemViewModel? SelectedEarlyPaymentDiscountItem 
                => EarlyPaymentDiscountItems.FirstOrDefault(i => i.IsApplied);
        
        public bool HasAppliedEarlyPaymendDiscount => SelectedEarlyPaymentDiscountItem != null;
        public ICommand ShowEarlyPaymentDiscountCommand => new Command(ShowEarlyPaymentDiscount);
        #endregion

        #region Edit Order & Order Status

        /// <summary>
        /// The status counts only if its name exactly matches a configured custom status that has
        /// item editing enabled; for example, an order in a status whose custom entry allows item
        /// editing yields true.
        /// </summary>
        public bool IsOrderEditable
            => Settings.SettingsPortal.CustomOrderStatuses
                   .Where(s => s.ItemEditingEnabled)
                   .Any(s => s.Name == InitialParameter?.Order.Status);
        /// <summary>
        /// Set by the background part of Initialize, true when at least one status transition is
        /// available for this order.
        /// </summary>
        private bool _canChangeOrderStatus;
        
        public bool CanChangeOrderStatus
        {
            get => _canChangeOrderStatus;
            set
            {
                if (_canChangeOrderStatus == value)
                    return;

                _canChangeOrderStatus = value;

                // These properties depend on this flag directly or through CanEditOrderPartially;
                // the command is re-raised so its binding picks up a fresh instance.
                RaisePropertyChanged(nameof(CanEditOrderPartially));;
                RaisePropertyChanged(nameof(CanEditThisOrder));;
                RaisePropertyChanged(nameof(IsPlaceThisOrderAgainVisible));;
                RaisePropertyChanged(nameof(IsEditOrderAgainVisible));;
                RaisePropertyChanged(nameof(IsPlaceThisOrderAgainVisibleInEditOrder));;
                RaisePropertyChanged(nameof(ChangeOrderStatusCommand));;
                RaisePropertyChanged(nameof(CanChangeOrderStatus));;
            }
        }

        /// <summary>
        /// Set by the background part of Initialize when any role of the current user appears in
        /// the workflow constraints that apply from the order's current status.
        /// </summary>
        private bool _canUserRoleEditThisOrder;
        public bool CanUserRoleEditThisOrder
        {
            get => _canUserRoleEditThisOrder;
            set
            {
                if (_canUserRoleEditThisOrder == value)
                    return;

                _canUserRoleEditThisOrder = value;

                RaisePropertyChanged(nameof(CanEditOrderPartially));;
                RaisePropertyChanged(nameof(CanEditThisOrder));;
                RaisePropertyChanged(nameof(IsPlaceThisOrderAgainVisible));;
                RaisePropertyChanged(nameof(IsEditOrderAgainVisible));;
                RaisePropertyChanged(nameof(IsPlaceThisOrderAgainVisibleInEditOrder));;
                RaisePropertyChanged(nameof(CanUserRoleEditThisOrder));;
            }
        }

        /// <summary>
        /// Full editing needs an editable status plus the update_documents capability, while
        /// partial editing needs a possible status change plus a permitted role; either one is
        /// enough for CanEditThisOrder.
        /// </summary>
        public bool CanEditOrderFully => IsOrderEditable && Session.CurrentUser.Can("update_documents");
        public bool CanEditOrderPartially => CanChangeOrderStatus && CanUserRoleEditThisOrder;
        public bool CanEditThisOrder => CanEditOrderFully || CanEditOrderPartially;
        public ICommand ChangeOrderStatusCommand => new Command(ChangeOrderStatus);
        
        /// <summary>
        /// Counts lines awaiting approval; Humanizer's ToQuantity puts that count before the Item
        /// resource word and pluralizes the word when the count is not one.
        /// </summary>
        public int PendingProductsCount => Items.Count(i => i.Status == LineItemStatus.PendingApproval);
        public string WarningMessagePendingProduct => AppResource.Item.ToQuantity(PendingProductsCount) ?? "";
        public bool IsWarningMessageVisible => PendingProductsCount > 0;
        public bool CanPlaceOrder => !IsBusy;
        #endregion
        
        public bool CanPrint => Mode != Mode.Confirmation;
        /// <summary>
        /// Payment-related orders allow PDF generation only once the order carries a PDF URL; other
        /// orders allow it whenever the view is not in confirmation mode.
        /// </summary>
        public bool CanGeneratePdf => Mode != Mode.Confirmation && (!IsOrderPaymentRelated || InitialParameter.Order.HasPdfUrl);
        public bool CanRestoreOrder => Mode != Mode.Confirmation && !IsOrderPaymentRelated && !IsClickee;

        public bool IsViewPdfMenuVisible => (InitialParameter.Order?.HasPdfUrl ?? false) || !IsOrderPaymentRelated;

        /// <summary>
        /// Users allowed to print offline documents see the menu even for an unsaved order;
        /// everyone else needs a saved order, meaning an Id above zero.
        /// </summary>
        public bool IsMenuButtonVisible
        {
            get
            {
                if (Session.CurrentUser?.Can("print_offline_documents") ?? false) return true;

                return OrderId > 0;
            }
        }

        public ICommand PrintCommand => new Command(() => Print());
        public ICommand PdfCommand => new Command(() => ViewPdfFile());

        /// <summary>
        /// Printing is hidden for one specific app configuration name, compared without regard to
        /// case.
        /// </summary>
        public bool IsPrintButtonVisible => !AppConfiguration.Name.Equals("Alvevo Direct Omni", StringComparison.OrdinalIgnoreCase);

        #endregion

        #region Public Methods

        /// <summary>
        /// Falls back to 0 when there is no parameter or no order.
        /// </summary>
        private int OrderId => InitialParameter?.Order?.Id ?? 0;

        /// <summary>
        /// Runs synchronously and returns a completed task. The background work it starts is not
        /// awaited, so permissions, notes and reloaded items may still be pending when it returns.
        /// Exceptions from the synchronous part go to HandleException instead of propagating.
        /// </summary>
        public override Task Initialize()
        {
            try
            {
                var ordering = Settings.CloudSettings.Ordering;
                SortingMethod = Settings.CloudSettings.SettingsCart.CartSortMode;
                InitializeOrderAgainPostDocumentOptions();

                var order = InitialParameter.Order;

                IsPriceAvailableSalesReturn = CanViewPrice && _cart.IsSalesReturnPriceAvailable(order, ordering);
                var statusSlug = order.StatusSlug;
                // ePOD needs a non-confirmation mode and a status slug listed in the ordering
                // settings; a null list yields false through the == true comparison.
                IsEpodEnabled = Mode != Mode.Confirmation
                                  && ordering.EpodOrderStatuses?.Contains(statusSlug) == true;
                // Pay now needs an invoice-type status with a positive outstanding balance, e.g.
                // an outstanding 50 shows the button while 0 hides it.
                IsPayNowButtonVisible = Mode != Mode.PaymentView && Mode != Mode.Confirmation
                                 && WpOrderStatuses.InvoiceStatusSlugs.Contains(statusSlug) && order.Outstanding > 0 ;

                ShowPriceInListing = ShouldShowPricesRelatedInformation;
                // Redeem mode hides the line totals but keeps the unit prices.
                ShowTotalPriceInListing = ShouldShowPricesRelatedInformation && !IsRedeemMode;

                UpdateFromAndToLocation(order.FromBranchId, order.ToBranchId);

                // Credit notes overwrite the listing flags set above with the sales-return price
                // availability, so these assignments must stay after the general ones.
                if (order.DocumentTypeSlug == "credit_note")
                {
                    ShowPriceInListing = IsPriceAvailableSalesReturn;
                    ShowTotalPriceInListing = IsPriceAvailableSalesReturn;
                    IsSalesReturnOder = true;
                    DeliveryAddress = order.ShippingAddress?.ToDisplayString() ?? string.Empty;
                }

                // True only when insurance lines exist and the list is not empty.
                HasInsuranceLines = !(order.InsuranceLines?.IsNullOrEmpty() ?? true);
                
                TotalRewardPoints = (IsRedeemMode) ? 0 : order.GetPointsEarned();
                
                CheckoutAddOns = _checkoutAddonService.InitializeForOrder(order);
                // The add-ons section appears for editable orders even when the order has no
                // add-ons yet.
                HasCheckoutAddOns = IsOrderEditable || CheckoutAddOns.Any(); ;

                CurrencySymbol = order.CurrencySymbol ?? Settings.CurrencySymbol;
                ShouldDisplayPriceInclusiveOfTax = Settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax;

                PaymentMethod = _paymentMethodFactory.GetPaymentMethodFromSlug(order.PaymentMethodSlug, order.User);
                // The fee is computed by the resolved payment method from the order total; when no
                // method is resolved the fee is 0.
                PaymentFee = PaymentMethod?.GetCharges(order.GetTotal()) ?? 0;
                PaymentValueDate = order.PaymentValueDate;
                DeliveryDate =  order.DeliveryDate;
                SetPickupDetailsBasedFromNote(order.Note);
                
                ShippingFee = order.GetShippingLinesTotal();
                InsuranceFee = order.GetInsuranceLinesTotal();
                DeliveryAddress = order.ShippingAddress?.ToDisplayString() ?? string.Empty;
                SelectedShippingLine = order.ShippingLines?.FirstOrDefault();

                TotalAfterDiscount = order.GetTotal();
                // Rounding is read from the first fee line titled exactly "Rounding Adjustment",
                // and is 0 when there is none.
                RoundingAdjustment = order.FeeLines?.FirstOrDefault(i => i.Title == "Rounding Adjustment")?.Total ?? 0;

                SignatureImageUrl = order.SignatureUrl;
                CreatedBy = order.GetDisplayCreatedBy();
                CreatedAt = order.GetCreatedAtDateTimeString();
                SelectedTermsConditions = order.PdfTemplateSelectedContents;
                // A non-empty order note is treated as a selected pickup method.
                IsPickupMethodSelected = !string.IsNullOrEmpty(order.Note);
                DriverName = order.DriverName; 
                DriverPhoneNumber = order.DriverPhoneNumber; 
                EstimatedTimeOfArrival = order.EstimatedTimeOfArrival; 
                TrackingUrl = order.TrackingUrl; 
                VehicleNumber = order.VehicleNumber;
                BonusLinkNumber = order.BonusLinkNumber;
                
                if (Mode == Mode.Confirmation)
                {
                    SelectedDocumentType = DocumentTypeUtil.GetDocumentTypeNameFromSlug(order.DocumentTypeSlug);
                    ShouldShowDocumentType = IsB2B;
                }

                UpdateMultiPaymentMethods();
                // Items are first built from whatever products are already cached, then rebuilt in
                // the background once products are fetched.
                UpdateItems(order);

                if (Mode == Mode.Confirmation)
                {
                    AnalyticsServiceUtil.TrackViewOrderConfirmation(Analytics, order, _deviceService.GetId());
                }
                else
                {
                    RunInBackground( async () =>
                    {
                        // Any status this order can move to enables status changes.
                        CanChangeOrderStatus = GetPossibleStatusesToChangeTo().Any();
                        
                        // A constraint applies when it has a target status, targets the current
                        // user and starts from the order's current status slug; the user roles of
                        // these constraints decide role-based editing.
                        var workflowConstraints = 
                            ordering.WorkflowConstraints.Where(x => x?.OrderStatuses?.To != null
                                                                  && x.IsFor(Session.CurrentUser)
                                                                  && x.IsFrom(InitialParameter.Order.StatusSlug));

                        var rolesToEdit = workflowConstraints.SelectMany(x => x.UserRoles);

                        // Example: if the applicable constraints list role ids 3 and 7 and the
                        // user holds role 7, CanUserRoleEditThisOrder becomes true.
                        CanUserRoleEditThisOrder = Session.CurrentUser.Roles.Any(role => rolesToEdit.Contains(role.Id));

                        // Called with null before any fetch; committed orders get a second call
                        // below with the fetched notes.
                        UpdateOrderNotes(null);
                        
                        // Products and branches are fetched before UpdateItems and
                        // UpdateFromAndToLocation run again, so the rebuilt items and branch names
                        // can use the freshly cached data.
                        await ReloadProductsInOrderAsync(order);
                        await FetchAndCacheBranchesAsync();
                        
                        UpdateItems(order);

                        UpdateFromAndToLocation(order.FromBranchId, order.ToBranchId);
                            
                        if (order.IsCommittedOrder)
                        {
                            var orderNotes = await FetchAndCacheOrderNotesAsync();
                            UpdateOrderNotes(orderNotes);
                        }

                    }, false, false);
                    

                }

                // In payment view, the early payment discounts are built from the selected
                // customer's price tags, and the picker starts hidden.
                if (InitialParameter.Mode == Mode.PaymentView)
                {
                    EarlyPaymentDiscountItems = ToEarlyPaymentDiscountItems(Session.SelectedCustomer.PriceTags, order).ToObservableCollection();
                    IsEarlyPaymentDiscountVisible = false; 
                }
                
                HasSummary = IsDirectB2C || IsOrderStatusVisible || HasCreatedAt || HasCreatedBy;
                // A missing status is filled in from the order before the order is prepared for
                // submission.
                order.Status = string.IsNullOrEmpty(order.Status) ? WpOrderStatuses.GetDefaultStatusFromOrder(order) : order.Status;
                var defaultValue = Session.CurrentUser?.Id ?? 0;
                // The fulfiller falls back to the current user's id, or to 0 when there is no
                // user.
                var fulfillerId = GetFulfillerIdFromOrder(order, defaultValue);
                CartService.SetRequiredFieldsForSubmission(order, null, fulfillerId);
            }
            catch (Exception e)
            {
                HandleException(e, true);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Example: a FulfillerId of null or 0 returns defaultValue, while a FulfillerId of 12
        /// returns 12.
        /// </summary>
        private static int GetFulfillerIdFromOrder(WpOrder order, int defaultValue)
        {
            var fulfillerId = order.FulfillerId ?? 0;
            return fulfillerId <= 0 ? defaultValue : fulfillerId;
        }

        #endregion

        /// <summary>
        /// Direct B2C clears the source branch. Otherwise a null id leaves the branch name
        /// unchanged, and a branch missing from the repository sets the name to null.
        /// </summary>
        protected void UpdateFromAndToLocation(int? fromBranchId, int? toBranchId)
        {
            if (IsDirectB2C)
            {
                FromBranch = string.Empty;
            }
            else if (fromBranchId.HasValue)
            {
                var fromBranch = _branchRepository.GetBranch(CurrentSupplier, fromBranchId.Value);
                FromBranch = fromBranch?.Name;
            }
            
            if (toBranchId.HasValue)
            {
                var toBranch = _branchRepository.GetBranch(CurrentSupplier, toBranchId.Value);
                ToBranch = toBranch?.Name;
            }
        }

        private async Task<IList<WpOrderNote>> FetchAndCacheOrderNotesAsync() 
            => await _orderRepository.FetchAndCacheOrderNotesAsync(CurrentSupplier, InitialParameter.Order.Id);

        /// <summary>
        /// Branches are fetched only when a branch name is still missing; B2C skips the fetch
        /// because it shows no source branch.
        /// </summary>
        private async Task FetchAndCacheBranchesAsync()
        {
            if (IsDirectB2C) return;
            if (!HasFromBranch || !HasToBranch)
            {
                await _branchRepository.FetchAndCacheBranchesAsync(CurrentSupplier, false);
            }
        }

        private async Task ReloadProductsInOrderAsync(WpOrder order)
        {
            // Lines without a product id map to 0, and duplicates are removed so each product is
            // requested once.
            var ids = order.LineItems.Select(lineItem => 
                lineItem.ProductId ?? 0).Distinct().ToArray();

            await _productRepository.FetchAndCacheProductsAsync(Session.Supplier, ids);
        }

        /// <summary>
        /// Re-fetches the order to get the server's current PDF URL; InitialParameter.Order is not
        /// replaced with the fetched copy.
        /// </summary>
        private async Task<string> FetchLatestOrderPdfUrlAsync()
        {
            var order = InitialParameter.Order;
            order = await _orderRepository.FetchAndCacheOrderAsync(CurrentSupplier, order.Id);

            return order.PdfUrl;
        }

        private void UpdateItems(WpOrder order)
        {
            // Child lines are kept separately; only top-level lines become item view models.
            ChildItems = order.LineItems.Where(c => c.IsChild);
            
            var isOrderEditable = OrderIntegrityService.IsSubmission(order);
            
            // Submissions, whether by view mode or by the order's integrity check, lock points on
            // every line item.
            var cartMode = ((IsSubmissionMode || isOrderEditable) ? NorroVoEnum.NorroVoLockPoints : NorroVoEnum.None);

            var lineItems = order.LineItems.Where(c => !c.IsChild).Select(i => ToLineItemViewModel(i, cartMode));

            var sortedItems = GetSortedItemViewModels(lineItems, SortingMethod);
            
            // Items is assigned on the foreground thread because this method is also called from
            // the background task.
            RunInForeground(() => Items = sortedItems, false);
        }

        private static ObservableCollection<LineItemViewModel> GetSortedItemViewModels(IEnumerable<LineItemViewModel> limeItemVms, string? sortingMethod)
        {
            // A null or empty sequence returns a new empty collection; otherwise items are ordered
            // by a comparer built from the sort mode string, which may be null.
            var items = limeItemVms == null ? new List<LineItemViewModel>() : limeItemVms.ToList();

            if (items.Count <= 0) return new ObservableCollection<LineItemViewModel>();
            var comparer = new LineItemViewModelComparer(sortingMethod);
            var sortItems = items?.OrderBy(vm => vm, comparer).ToObservableCollection() ??
                            new ObservableCollection<LineItemViewModel>();
            return sortItems;
        }
    }
}
