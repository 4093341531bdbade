/*
 * Fills the order screen's view model from the order in its parameter, and serves its print and
 * PDF actions. Initialize copies settings, session data and order fields into display properties.
 * It then starts background work: in confirmation mode it refetches the order and its products,
 * otherwise it fetches the order notes. It builds the line items last. Print and ViewPdfFile run
 * in the background and put today's UTC date on an order with no creation date. They then print,
 * open the stored PDF URL, or generate a PDF from the current Items. OnSelectingItem uses
 * NavigationState so that only one item-details navigation runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Comparers;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using DynamicData;
using Humanizer;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class OrderViewModel : BasePriceWithResultViewModel<OrderParameter, bool>, IAddToCartContainer
    {
        /// <summary>
        /// Delayed uploading needs the cart setting and online mode. It is also turned off for an
        /// FFM supplier whose order status is one of the sales order status slugs.
        /// </summary>
        public bool ShouldDelayedUploadDocuments =>
            Settings.CloudSettings.SettingsCart.EnableDelayedUploadDocuments &&
            !Session.IsOfflineMode &&
            !(Session.Supplier.IsFfm && WpOrderStatuses.SalesOrderStatusSlugs.Contains(InitialParameter.Order.StatusSlug));

        /// <summary>
        /// The PDF menu needs a stored PDF URL, or an order that is not payment related
        /// (ViewPdfFile can generate one locally), plus the user's PDF capability. A null order
        /// counts as having no PDF URL.
        /// </summary>
        public bool IsViewPdfMenuVisible => ((InitialParameter.Order?.HasPdfUrl ?? false) || !IsOrderPaymentRelated)
                                            && UserHaveCapabilityViewPDF;

        /// <summary>
        /// The menu stays hidden in confirmation mode and for draft orders, even when printing or
        /// PDF viewing would otherwise be available.
        /// </summary>
        public bool IsMenuButtonVisible => (IsPrintOrderVisible() || IsViewPdfMenuVisible) &&
                                           InitialParameter.Mode != Mode.Confirmation &&
                                           !InitialParameter.Order.IsDraftOrder;

        /// <summary>
        /// A new Command is created on each read of the property. Its CanExecute blocks the action
        /// in confirmation mode.
        /// </summary>
        public ICommand PrintCommand => new Command(Print, () => InitialParameter.Mode != Mode.Confirmation);
        public ICommand PdfCommand => new Command(ViewPdfFile, () => InitialParameter.Mode != Mode.Confirmation);

        public bool IsPendingPaymentApprovalVisible => Settings.CloudSettings.SettingsPayment.ShowPendingApprovalDetails;

        /// <summary>
        /// A null status slug is compared as an empty string, so it matches none of the three
        /// invoice slugs and yields false.
        /// </summary>
        public bool IsPaymentRelated => "invoice".Equals(InitialParameter.Order.StatusSlug ?? "") ||
                                        "temporary-invoice".Equals(InitialParameter.Order.StatusSlug ?? "") ||
                                        "proforma-invoice".Equals(InitialParameter.Order.StatusSlug ?? "");

        public bool IsPendingApprovalAmountVisible => InitialParameter.Order.IsPendingPaymentApproval;

        public decimal PendingApprovalAmount => InitialParameter.Order.PendingPaymentApprovalAmount;

        public decimal OutstandingAmount => InitialParameter.Order.CustomFieldOutstanding;
        
        
        /// <summary>
        /// Any user may view PDFs when prices are not hidden by default and the supplier is not on
        /// Cloud2. Otherwise the current user's read_document_pdfs capability decides.
        /// </summary>
        public bool UserHaveCapabilityViewPDF
        {
            get
            {
                if (!Settings.CloudSettings.Users.HidePricesByDefault && !CurrentSupplier.IsOnCloud2)
                {
                    return true;
                }

                return Session.CurrentUser.Can("read_document_pdfs");
            }
        }

        /// <summary>
        /// Uses the same gate as UserHaveCapabilityViewPDF but checks read_document_prices.
        /// Initialize uses it for ShowPriceInListing and ShowTotalPriceInListing.
        /// </summary>
        public bool UserHaveCapabilityViewPrice
        {
            get
            {
                if (!Settings.CloudSettings.Users.HidePricesByDefault && !CurrentSupplier.IsOnCloud2)
                {
                    return true;
                }

                return Session.CurrentUser.Can("read_document_prices");
            }
        }

        private string _documentLevelIncotermType;
        public string DocumentLevelIncotermType
        {
            get => _documentLevelIncotermType;
            set
            {
                // The comparison is ordinal and two nulls count as equal, so setting an unchanged
                // value raises no notifications. Null and empty differ here: changing null to ""
                // raises both notifications, while HasDocumentLevelIncotermType stays false.
                if (string.Equals(_documentLevelIncotermType, value, StringComparison.Ordinal))
                {
                    return;
                }

                _documentLevelIncotermType = value;
                // The derived Has flag is raised before the value itself, so bindings on either
                // are refreshed.
                RaisePropertyChanged(() => HasDocumentLevelIncotermType);
                RaisePropertyChanged(() => DocumentLevelIncotermType);
            }
        }

        private string _documentLevelIncotermFrom;
        public string DocumentLevelIncotermFrom
        {
            get => _documentLevelIncotermFrom;
            set
            {
                if (string.Equals(_documentLevelIncotermFrom, value, StringComparison.Ordinal))
                {
                    return;
                }

                _documentLevelIncotermFrom = value;
                RaisePropertyChanged(() => HasDocumentLevelIncotermFrom);
                RaisePropertyChanged(() => DocumentLevelIncotermFrom);
            }
        }

        private string _documentLevelIncotermTo;
        public string DocumentLevelIncotermTo
        {
            get => _documentLevelIncotermTo;
            set
            {
                if (string.Equals(_documentLevelIncotermTo, value, StringComparison.Ordinal))
                {
                    return;
                }

                _documentLevelIncotermTo = value;
                RaisePropertyChanged(() => HasDocumentLevelIncotermTo);
                RaisePropertyChanged(() => DocumentLevelIncotermTo);
            }
        }

        /// <summary>
        /// Both null and empty count as no value.
        /// </summary>
        public bool HasDocumentLevelIncotermType => !string.IsNullOrEmpty(DocumentLevelIncotermType);

        public bool HasDocumentLevelIncotermFrom => !string.IsNullOrEmpty(DocumentLevelIncotermFrom);

        public bool HasDocumentLevelIncotermTo => !string.IsNullOrEmpty(DocumentLevelIncotermTo);

        /// <summary>
        /// The order of steps matters, because later flags read earlier ones. Items are built only
        /// at the end, after every flag they depend on has been set.
        /// </summary>
        public override async Task Initialize()
        {
            var orderingSetting = Settings.CloudSettings.Ordering;
            SortingMethod = Settings.CloudSettings.SettingsCart.CartSortMode;
            
            InitializeOrderAgainPostDocumentOptions();
            InitializeCreditApproval();

            WpOrder order = InitialParameter.Order;

            DocumentNumber = order.DocumentNumber;
            ExternalDocumentNumber = order.ExternalDocumentNumber;
            string documentType = DocumentTypeUtil.GetDocumentTypeNameFromSlug(order.DocumentTypeSlug ?? "");
            SelectedPostDocumentOption = documentType;
            IsPriceAvailableSalesReturn = CanViewPrice && _cart.IsSalesReturnPriceAvailable(order, orderingSetting);
            string orderStatus = order.StatusSlug;
            // ePOD needs a mode other than confirmation and a status in the configured ePOD status
            // list. It also needs the restore-draft option to be hidden. A null status list counts
            // as not listed.
            IsEpodEnabled = Mode != Mode.Confirmation && (orderingSetting.EpodOrderStatuses?.Contains(orderStatus) ?? false) && !IsRestoreDraftOrderVisible;
            
            // && binds tighter than ||, so an invoice or proforma-invoice needs an outstanding
            // amount above zero, but a pending order does not. For example, proforma-invoice with
            // Outstanding 0 gives false, while pending with Outstanding 0 gives true, if the other
            // conditions hold.
            IsPayNowButtonVisible = Mode != Mode.PaymentView &&
                                    Mode != Mode.Confirmation &&
                                    IsPaymentButtonVisibleBasedOnPendingPaymentStatus() &&
                                    !WpOrderStatuses.SalesOrderStatusSlugs.Contains(orderStatus) &&
                                    ((WpOrderStatuses.InvoiceStatusSlugs.Contains(orderStatus) ||
                                      orderStatus == "proforma-invoice") &&
                                     order.Outstanding > 0 ||
                                     orderStatus == "pending");

            ShowPriceInListing = ShouldShowPricesRelatedInformation && UserHaveCapabilityViewPrice;
            // Totals are also hidden in redeem mode; unit prices are not.
            ShowTotalPriceInListing = ShouldShowPricesRelatedInformation && !IsRedeemMode && UserHaveCapabilityViewPrice;
            
            var fromBranchId = order.FromBranchId;
            var toBranchId = order.ToBranchId;
            UpdateFromAndToLocation(fromBranchId, toBranchId);

            InitializeDocumentLevelIncoterm();

            // Credit notes replace both price flags set above. They use sales-return price
            // availability instead of ShouldShowPricesRelatedInformation, so totals can show even
            // in redeem mode.
            if (order.DocumentTypeSlug == "credit_note")
            {
                // this is a sales return
                ShowPriceInListing = IsPriceAvailableSalesReturn && UserHaveCapabilityViewPrice;
                ShowTotalPriceInListing = IsPriceAvailableSalesReturn && UserHaveCapabilityViewPrice;
                IsSalesReturnOrder = true;
                DeliveryAddress = order.ShippingAddress?.ToDisplayString() ?? string.Empty;
            }

            InitializeDocumentTransfer();
            
            HasInsuranceLines = !order.InsuranceLines.IsNullOrEmpty();
            // Redeem mode shows zero earned points. A null PointsEarned also gives 0.
            TotalRewardPoints = IsRedeemMode ? 0 : (order.PointsEarned ?? 0);

            CheckoutAddOns = _checkoutAddonService.InitializeForOrder(order);
            // The add-ons section shows for an editable order even when it has no add-ons.
            HasCheckoutAddOns = IsOrderEditable || CheckoutAddOns.Any();

            CurrencySymbol = order.CurrencySymbol ?? Settings.CurrencySymbol;
            ShouldDisplayPriceInclusiveOfTax = Settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax;
            PaymentMethod = _paymentMethodFactory.GetPaymentMethodFromSlug(order.PaymentMethodSlug, order.User);
            // The resolved payment method computes the fee from the order total. When no method is
            // resolved, the fee is 0.
            PaymentFee = PaymentMethod?.GetCharges(order.GetTotal()) ?? 0;
            PaymentValueDate = order.PaymentValueDate;
            DeliveryDate = order.DeliveryDate;
            DeliveredAt = order.DeliveredAt;
            DeliveredByName = order.DeliveredByName;
            SetPickupDetailsBasedFromNote(order.Note);
            ShippingFee = order.GetShippingLinesTotal();
            InsuranceFee = order.GetInsuranceLinesTotal();
            DeliveryAddress = order.ShippingAddress?.ToDisplayString() ?? string.Empty;
            SelectedShippingLine = order.ShippingLines?.FirstOrDefault();
            TotalAfterDiscount = order.GetTotal();
            // Takes the total of the first fee line titled exactly "Rounding Adjustment". If there
            // is no such line, or no fee lines at all, the value is 0.
            RoundingAdjustment = order.FeeLines?.FirstOrDefault(i => i.Title == "Rounding Adjustment")?.Total ?? 0;

            SignatureImageUrl = order.SignatureUrl;
            CreatedBy = order.GetDisplayCreatedBy();
            CreatedAt = order.GetCreatedAtDateTimeString();
            PackedByName = order.PackedByName;
            PackedAt = order.GetPackedAtDateTimeString();
            SelectedTermsConditions = order.PdfTemplateSelectedContents;
            // Pickup counts as selected whenever the order has any note text at all.
            IsPickupMethodSelected = !string.IsNullOrEmpty(order.Note);
            DriverName = order.DriverName;
            DriverPhoneNumber = order.DriverPhoneNumber;
            EstimatedTimeOfArrival = order.EstimatedTimeOfArrival;
            TrackingUrl = order.TrackingUrl;
            VehicleNumber = order.VehicleNumber;
            BonusLinkNumber = order.BonusLinkNumber;
            IsCashLabelVisible = order?.PaymentMethodSlug == CashPaymentSlug;

            // EPOD
            if (order.DocumentTypeSlug == "delivery_order" && order.StatusSlug == "delivered" && UiEpodModel.IsEpodVisible(order))
            {
                // The ePOD model is built only for delivered delivery orders that UiEpodModel
                // reports as visible. Otherwise EpodModel is left unchanged.
                EpodModel = new UiEpodModel(order, _checkoutAddonService);
            }

            if (Mode == Mode.Confirmation)
            {
                SelectedDocumentType = DocumentTypeUtil.GetDocumentTypeNameFromSlug(order.DocumentTypeSlug);
                ShouldShowDocumentType = !IsPurchaseOrder && !IsGoodsReceivedNoteOrder;
            }

            UpdateMultiPaymentMethods();

            // The background work is not awaited, so Initialize can finish before the refetch or
            // the note fetch completes.
            if (Mode == Mode.Confirmation)
            {
                // Fetch order from API then refresh products in local DB to get missing new images if any.
                RunInBackground(async () =>
                {
                    await _orderRepository.FetchAndCacheOrderAsync(Session.Supplier, order.Id);
                    await FetchAndCacheTaxesIfNeededAsync();

                    // A null ProductId becomes 0 through GetValueOrDefault, and duplicates are
                    // merged. For example, ids 5, null, 5 give [5, 0].
                    int[] updatedProductIds = order.LineItems
                        .Select(lineItem => lineItem.ProductId.GetValueOrDefault())
                        .Distinct()
                        .ToArray();
                    await _productRepository.FetchAndCacheProductsAsync(Session.Supplier, updatedProductIds);
                });
                // The confirmation view is tracked at once, without waiting for the background
                // refresh.
                AnalyticsServiceUtil.TrackViewOrderConfirmation(Analytics, order, _deviceService.GetId());
            }
            else
            {
                RunInBackground(async () =>
                {
                    IList<WpOrderNote> notes = await FetchAndCacheOrderNotesAsync();
                    UpdateOrderNotes(notes);
                });
            }

            // This check reads InitialParameter.Mode, while the checks above read Mode.
            if (InitialParameter.Mode == Mode.PaymentView)
            {
                EarlyPaymentDiscountItems =
                    ToEarlyPaymentDiscountItems(Session.SelectedCustomer.PriceTags, order).ToObservableCollection();
                IsEarlyPaymentDiscountVisible = false;
            }

            // The summary also shows in confirmation mode when no status, creation date or creator
            // is available.
            HasSummary = IsOrderStatusVisible || HasCreatedAt || HasCreatedBy ||
                         Mode == Mode.Confirmation;

            SubscribeToEvents();

            // Runs last, because the line conversions read IsSalesReturnOrder, CurrencySymbol,
            // IsPriceAvailableSalesReturn and the price flags set above.
            await UpdateOrderItemsAsync(order, orderingSetting);
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Refreshes the cart badge in the background each time the view appears.
            RunInBackground(UpdateCartBadgeQuantity, false, true);
        }

        /// <summary>
        /// Each side is looked up only when its id is given. An id with no cached branch sets the
        /// name to null. A missing id leaves the earlier name as it was.
        /// </summary>
        protected void UpdateFromAndToLocation(int? fromBranchId, int? toBranchId)
        {
            if (fromBranchId.HasValue)
            {
                WpBranch? fromBranch = _branchRepository.GetBranch(CurrentSupplier, fromBranchId.Value);
                FromBranch = fromBranch?.Name;
            }

            if (toBranchId.HasValue)
            {
                WpBranch? toBranch = _branchRepository.GetBranch(CurrentSupplier, toBranchId.Value);
                ToBranch = toBranch?.Name;
            }
        }

        /// <summary>
        /// A draft order or an id of zero or below returns an empty list without a request.
        /// Exceptions are logged through PrintDebugInfo and also give an empty list.
        /// UpdateOrderNotes therefore always receives a non-null list from here.
        /// </summary>
        private async Task<IList<WpOrderNote>> FetchAndCacheOrderNotesAsync()
        {
            var notes = new List<WpOrderNote>();

            try
            {
                WpOrder order = InitialParameter.Order;
                int id = order.Id;
                if (order.IsDraftOrder || id <= 0)
                {
                    return notes;
                }

                return await _orderRepository.FetchAndCacheOrderNotesAsync(CurrentSupplier, id);
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
            }

            return notes;
        }

        private async Task FetchAndCacheBranchesAsync()
        {
            // The fetch runs when either branch name is missing; it is skipped only when both are
            // present.
            if (!HasFromBranch || !HasToBranch)
            {
                await _branchRepository.FetchAndCacheBranchesAsync(CurrentSupplier, false);
            }
        }

        private async Task ReloadProductsInOrderAsync(WpOrder order)
        {
            int[] updatedProductIds = order.LineItems
                                           .Select(lineItem => lineItem.ProductId.GetValueOrDefault())
                                           .Distinct()
                                           .ToArray();
            await _productRepository.FetchAndCacheProductsAsync(Session.Supplier, updatedProductIds);
        }

        private async Task<string> FetchLatestOrderPdfUrlAsync()
        {
            WpOrder order = InitialParameter.Order;
            // Refetches and caches the order, then returns its PdfUrl. ViewPdfFile passes this
            // method as a callback, so the PDF executor can ask for a fresh URL.
            order = await _orderRepository.FetchAndCacheOrderAsync(CurrentSupplier, order.Id);
            return order.PdfUrl;
        }

        private List<LineItemViewModel> GetUpdatedItems(WpOrder order)
        {
            IList<WpLineItem> lineItems = GetOrderLineItems(order);

            // ChildItems must be set before the conversion loop, because ToLineItemViewModel hands
            // it to every parent line. Child lines never become view models of their own.
            ChildItems = lineItems.Where(c => c.IsChild).ToList();

            List<WpLineItem> parentItems = lineItems.Where(c => !c.IsChild).ToList();
            var vms = new List<LineItemViewModel>();
            IList<WpBranch>? branches = _branchRepository.GetBranches(CurrentSupplier);
            foreach (WpLineItem lineItem in parentItems)
            {
                LineItemViewModel vm = ToLineItemViewModel(lineItem, branches);
                vms.Add(vm);
            }

            List<LineItemViewModel> sortedLineItems = GetSortedItemViewModels(vms);
            // A null or empty sort result is replaced by a new empty list, so callers never
            // receive null.
            return sortedLineItems.IsNullOrEmpty() ? new List<LineItemViewModel>() : sortedLineItems;
        }
        
        /// <summary>
        /// The lines replace those listed before (UpdateOrderItemsAsync lists them again once products have reloaded).
        /// </summary>
        private void UpdateOrderItems(WpOrder order)
        {
            UpdatedOrderItems = GetUpdatedItems(order);
            
            Items.Clear();
            foreach (LineItemViewModel item in UpdatedOrderItems)
            {
                Items.Add(item);
            }
            
            // Raises change notifications for every property, since the items feed totals and
            // flags shown around the list.
            RaiseAllPropertiesChanged();
        }

        protected virtual IList<WpLineItem> GetOrderLineItems(WpOrder order)
        {
            // A null LineItems is treated as an order with no lines. Derived view models can
            // override which lines are listed.
            return order.LineItems ?? new List<WpLineItem>();
        }

        private List<LineItemViewModel> GetSortedItemViewModels(List<LineItemViewModel> limeItemVms)
        {
            return _orderIntegrity.GetSortedItemViewModels(limeItemVms, SortingMethod);
        }

        private LineItemViewModel ToLineItemViewModel(WpLineItem lineItem, IList<WpBranch>? branches = null)
        {
            // All display flags are passed by value at call time, so lines built before Initialize
            // sets its flags would not show them.
            return _orderIntegrity.ToLineItemViewModel(CurrentSupplier, this, Mode, IsSalesReturnOrder, IsRedeemMode,
                             CanViewPrice, IsRewardAvailable, IsPriceAvailableSalesReturn, ShouldShowPricesRelatedInformation,
                CurrencySymbol, lineItem, ChildItems, branches);
        }

        /// <summary>
        /// The navigation flag is set before the product checks and cleared again by the early
        /// returns for a missing product id, an unknown product or a zero quantity, and once the
        /// navigation has ended.
        /// </summary>
        protected virtual void OnSelectingItem(LineItemViewModel item)
        {
            RunInBackground(async () =>
            {
                // A second tap while a navigation is still running is ignored.
                if (NavigationState == NavigationState.InProgress)
                {
                    return;
                }

                NavigationState = NavigationState.InProgress;
            
                int? productId = item.ProductId;
                if (!productId.HasValue)
                {
                    NavigationState = NavigationState.None;
                    return;
                }

                // A missing product in the local repository, or a zero quantity, ends the action
                // without navigating.
                WpProduct? product = _productRepository.GetProduct(Session.Supplier, item.ProductId.Value);
                if (product == null || item.Quantity == 0)
                {
                    NavigationState = NavigationState.None;
                    return;
                }

                IList<WpBranch>? branches = _branchRepository.GetBranches(CurrentSupplier);
                var cartItemParam = new ItemDetailsParameter { Product = product, Mode = Mode };
                await Navigation.Navigate<ItemDetailsViewModel, ItemDetailsParameter>(cartItemParam);
                NavigationState = NavigationState.None;
            });
        }

        private void UpdateOrderNotes(IList<WpOrderNote> fetchedNotes = null)
        {
            List<WpOrderNote> notes = new List<WpOrderNote>();
            // A null argument reads the cached notes from the repository. Initialize passes the
            // freshly fetched list instead.
            notes = fetchedNotes == null ? _orderRepository.GetOrderNotes(CurrentSupplier, InitialParameter.Order.Id).ToList() : fetchedNotes.ToList();
            OrderNotes = notes.Select(x => ConvertToItemViewModel(x)).ToList();

            // The compact view shows the first three notes, and View all appears only above three.
            // For example, 5 notes show 3 and set IsViewAllAvailable to true.
            IEnumerable<OrderNoteItemViewModel> orderNotesMini = OrderNotes.Take(3);
            OrderNotesMini = new ObservableCollection<OrderNoteItemViewModel>(orderNotesMini);
            IsViewAllAvailable = OrderNotes.Count > 3;

            OrderNotesCount = OrderNotes.Count();
        }

        /// <summary>
        /// HTML is stripped from the note text. The other fields are copied across as they are.
        /// </summary>
        private OrderNoteItemViewModel ConvertToItemViewModel(WpOrderNote orderNote)
        {
            return new OrderNoteItemViewModel()
            {
                Note = orderNote.Note.RemoveHtml(),
                NoteAttachment = orderNote.NoteAttachment,
                CreatedAt = orderNote.CreatedAt,
                IsCustomerNote = orderNote.IsCustomerNote,
                Id = orderNote.Id
            };
        }

        private void Print()
        {
            RunInBackground(async () =>
            {
                Dialog.ShowToast(AppResource.Printing);

                WpOrder order = InitialParameter.Order;
                DateTime now = DateTime.UtcNow.Date;
                // An unset creation date (DateTime.MinValue) is replaced with today's UTC date at
                // midnight. This changes the order object held by InitialParameter, so the new
                // date stays for later prints and PDFs.
                if (order.CreatedAt.Date == DateTime.MinValue)
                {
                    order.CreatedAt = now;
                }

                // A failed print shows an alert and stops, so the completion toast appears only on
                // success.
                bool success = await _printing.PrintB2bOrderAsync(InitialParameter.Order, CurrentSupplier);
                if (!success)
                {
                    await Dialog.AlertAsync(AppResource.PrintingFailedMessage, AppResource.PrintingFailed);
                    return;
                }
                
                Dialog.ShowToast(AppResource.PrintingComplete);
            });
        }

        private void ViewPdfFile()
        {
            RunInBackground(async () =>
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    WpOrder order = InitialParameter.Order;
                    DateTime now = DateTime.UtcNow.Date;
                    if (order.CreatedAt.Date == DateTime.MinValue)
                    {
                        order.CreatedAt = now;
                    }

                    // A stored PDF URL is opened with a refresh callback. Without one, a PDF is
                    // generated locally, but only for orders that are not payment related.
                    // Otherwise nothing happens.
                    if (order.HasPdfUrl)
                    {
                        await _pdfExecutor.ViewAsync(AppResource.OrderPdf, order.PdfUrl, FetchLatestOrderPdfUrlAsync);
                    }
                    else if (!IsOrderPaymentRelated)
                    {
                        try
                        {
                            // The PDF is built from the current Items, so it follows their sorted
                            // order and their parent/child grouping.
                            Stream pdf = await _pdfGeneration.GenerateOrderPdfAsync(order, Items, ShouldDisplayPriceInclusiveOfTax);
                            await _pdfExecutor.ViewAsync(AppResource.OrderPdf, pdf);
                        }
                        catch (Exception ex)
                        {
                            // Only DataException shows a message, and it quotes the first
                            // single-quoted fragment of the exception message. For example, a
                            // message containing 'Qty' gives "'Qty'" with the quotes included. Any
                            // other exception ends the action without a message.
                            if (ex is System.Data.DataException)
                            {
                                var regex = new Regex("\\'.*?\\'");
                                MatchCollection matches =  regex.Matches(ex.Message);
                                var message = AppResource.DuplicatedColumnNameInPDF;
                                if (matches.Count > 0)
                                {
                                    message = string.Format(AppResource.DuplicatedColumnNameInPDFWithInput, matches[0].Value);
                                }
                                Dialog.ShowToast(message);
                            }
                        }
                    }
                });
            }, true);
        }

        private IList<WpLineItem> SortLineItems(IList<WpLineItem> lineItems)
        {
            // Sorts the raw line items with the same sort mode used for the displayed view models.
            var comparer = new WpLineItemComparer(SortingMethod);
            return lineItems
                .OrderBy(vm => vm, comparer)
                .ToList();
        }

        private void PlaceOrder()
        {
            RunInBackground(async () =>
            {
                await OnPlacingOrderAsync();
            });
        }

        /// <summary>
        /// Returns PlaceOrderAsync's result. Any exception is passed to HandleExceptionAsync and
        /// the method returns false.
        /// </summary>
        private async Task<bool> OnPlacingOrderAsync()
        {
            try
            {
                return await PlaceOrderAsync();
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex);
            }

            return false;
        }

        // Taxes come with the site meta synced on entering the company in this version, so there is
        // nothing extra to fetch here.
        private Task FetchAndCacheTaxesIfNeededAsync() => Task.CompletedTask;

        // Guards OnSelectingItem against a second tap while its navigation is still running.
        private NavigationState _navigationState;
        /// <summary>
        /// A plain field-backed property with no change notification, because the value only guards
        /// OnSelectingItem and is not bound.
        /// </summary>
        private NavigationState NavigationState { get => _navigationState; set => _navigationState = value; }
    }

    // The states OrderViewModel.NavigationState moves through while OnSelectingItem navigates.
    internal enum NavigationState { None, InProgress }
}
