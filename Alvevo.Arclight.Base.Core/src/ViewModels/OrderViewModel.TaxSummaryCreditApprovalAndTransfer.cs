/*
 * Builds the cart, tax and credit views for a single order. For a transferred document, each child
 * line of a composite parent is matched to one composite component, turned into a cart item with a
 * per-parent quantity, and the parent gets the children and, if it is priced individually, the
 * summed prices. Cart popup and badge state read and reset the cart kept under the
 * "DocumentTransfer" key. The tax summary groups line items by tax name and sums how far each
 * tax-inclusive total exceeds its plain total. Credit approval data and user credit figures load
 * in two separate background tasks, and their results land in the bound properties.
 * CurrentBottomPopup is set before popup visibility so that later close logic can see which popup
 * is open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.ViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Utils;
using Xamarin.Forms;
using Alvevo.SharedLibrary.Utils;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class OrderViewModel : BasePriceWithResultViewModel<OrderParameter, bool>, IAddToCartContainer
    {
        /// <summary>
        /// Returns without touching the parent when no order line matches it. Otherwise each child
        /// line claims the first component it fits, gets a cart item, and is linked to the parent,
        /// and the parent's children list is replaced with the matched items.
        /// </summary>
        public void AnnotateCompositeChildrenCartItems(WpOrder order, DocumentTransferCartLineItem parentDocumentTransferCartLineItem)
        {
            var product = parentDocumentTransferCartLineItem.Product;

            // A null order or null LineItems also yields null here, so both end in the early
            // return below.
            var parentLineItem = order?.LineItems?.FirstOrDefault(i => i.LineItemId == parentDocumentTransferCartLineItem.LineItemIdBasedOnDocument);

            if (parentLineItem == null)
            {
                return;
            }

            // When this is true, a zero-total child may only match a free component and a charged
            // child may only match a paid one. A null UserId is passed as 0.
            var isFlexiCompositeFreedomFeatureEnabled = product.IsFlexiCompositeBasedOnCustomer(order.UserId ?? default) && product.IsValidNow();

            var compositeComponentsList = product.CompositeProductDetails.CompositeComponents.ToList();
            // Persisted ids are preferred and temporary ids are the fallback. The lookup below
            // makes the same null test, so it searches LineItemId or TemporaryId to match the list
            // in use.
            var childIds = parentLineItem.CompositeChildrenLineItemIds ?? parentLineItem.TemporaryCompositeChildrenLineItemIds;
            // Holds the product id of every child matched so far, so a later child can count how
            // often its product was already used.
            var productIds = new List<int>();

            // With these two fixed values, the test before the price override is always true, so
            // non-child cart items always get component-derived prices.
            var addComponentQuantityBasedOnParentQuantity = false;
            var isDocumentTransfer = true;

            var children = new List<CartLineItem>();

            // Running totals of price times per-parent quantity. For example, children at 10 × 2
            // and 5 × 1 give the parent a regular price of 25. If no child matches, both stay 0.
            var packageComponentsParentRegularPriceSummation = 0m;
            var packageComponentsParentUnitPriceSummation = 0m;

            foreach (var childId in childIds)
            {
                // First throws if no order line carries this id, so every listed child id has to
                // exist in the order's lines.
                var childLineItem = parentLineItem.CompositeChildrenLineItemIds != null
                    ? order.LineItems.Where(i => i.LineItemId == childId).First()
                    : order.LineItems.Where(i => i.TemporaryId == childId).First();

                // Components are tried in order and the break at the end stops at the first one
                // accepted. A child that fits no component is left out of the children list.
                for (int j = 0; j < compositeComponentsList.Count(); j++)
                {
                    if (isFlexiCompositeFreedomFeatureEnabled && childLineItem.Total == 0 && !compositeComponentsList[j].IsComponentFree())
                        continue;
                    
                    if (isFlexiCompositeFreedomFeatureEnabled && childLineItem.Total != 0 && compositeComponentsList[j].IsComponentFree())
                        continue;

                    // Picks the first product of component j that ContainsProductOrVariationId
                    // accepts for the child's product id, which is 0 when the id is null.
                    var childProduct = compositeComponentsList[j].Products
                        .Where(product => product.ContainsProductOrVariationId(childLineItem.ProductId ?? default))
                        .FirstOrDefault();

                    if (childProduct == null)
                    {
                        continue;
                    }

                    // Fit free quantity constraint
                    // This child product is already used to do a package part
                    if (productIds.Count(c => c == childProduct.Id) > j)
                    {
                        // The test above is true when earlier matches of this product outnumber
                        // the index j. For example, a product used twice already, checked at j =
                        // 1, gives 2 > 1. The component is then skipped unless its
                        // DifferentSkuFreeQuantity is set and nonzero, and a null counts as zero.
                        var differentSkuFreeQuantity = compositeComponentsList[j].DifferentSkuFreeQuantity;

                        if ((differentSkuFreeQuantity ?? 0) == 0) continue;
                    }

                    // The item is built for the "DocumentTransfer" cart. Reading UserId.Value
                    // requires the order to have a user, although the flexi check above tolerated
                    // a null.
                    var cartItem = _cart.GetCartItemFromLineItem(
                                                childLineItem,
                                                childProduct,
                                                order.UserId.Value,
                                                "DocumentTransfer",
                                                isDocumentTransfer,
                                                addComponentQuantityBasedOnParentQuantity);

                    // Turns the order's total child quantity into a quantity per parent. For
                    // example, a child quantity of 6 under a parent quantity of 3 gives 2. The
                    // same figure becomes the suggested component quantity.
                    cartItem.Quantity = (childLineItem.Quantity / parentLineItem.Quantity);
                    cartItem.CompositeComponentSuggestedQuantity = cartItem.Quantity;

                    // The test uses the parent's product, so children are re-priced only when the
                    // parent is priced individually.
                    if (product.IsPricedIndividually)
                    {
                        cartItem.IsPricedIndividually = true;

                        // Items the cart already marks as composite children keep the prices
                        // GetCartItemFromLineItem gave them.
                        if (!cartItem.IsCompositeChild)
                        {
                            if (!addComponentQuantityBasedOnParentQuantity || !isDocumentTransfer)
                            {
                                var composite_component_product_discount_percentage = compositeComponentsList[j].DiscountPercentage ?? 0;

                                // A component FixedPrice wins for both regular and unit price.
                                // Without it, the regular price is the base price of the allowed
                                // variation, and the unit price applies the component's discount
                                // settings, with a missing percentage treated as 0 and a missing
                                // DiscountOnRegularPrice as false.
                                cartItem.ProductRegularPrice = compositeComponentsList[j].FixedPrice
                                                               ?? _productIntegrity.GetBasePrice(childProduct, childProduct.AllowedVariation.Id);

                                cartItem.ProductUnitPrice = compositeComponentsList[j].FixedPrice 
                                                            ?? _productIntegrity.GetDiscountedCompositeChildrenPrice(
                                                                childProduct,
                                                                compositeComponentsList[j].DiscountOnRegularPrice ?? false,
                                                                composite_component_product_discount_percentage,
                                                                compositeComponentsList[j].DiscountAmount,
                                                                null,
                                                                false);
                            }
                        }

                        // Sums use the prices after any override, weighted by the per-parent
                        // quantity.
                        packageComponentsParentRegularPriceSummation += cartItem.ProductRegularPrice * cartItem.Quantity;
                        packageComponentsParentUnitPriceSummation += cartItem.ProductUnitPrice * cartItem.Quantity;
                    }

                    // Recording the id feeds the reuse count above. The break then stops this
                    // child from filling more than one component.
                    productIds.Add(childProduct.Id);
                    cartItem.PackageParentId = parentDocumentTransferCartLineItem.Id;
                    children.Add(cartItem);
                    break;
                }
            }

            // The parent's prices are replaced by the children's sums, so they become 0 when
            // nothing matched.
            if (product.IsPricedIndividually)
            {
                parentDocumentTransferCartLineItem.IsPricedIndividually = true;

                parentDocumentTransferCartLineItem.ProductRegularPrice = packageComponentsParentRegularPriceSummation;
                parentDocumentTransferCartLineItem.ProductUnitPrice = packageComponentsParentUnitPriceSummation;
            }

            // The parent's attribute option fields are blanked and its children list is replaced,
            // not appended to.
            parentDocumentTransferCartLineItem.ProductAttributeOptionName = string.Empty;
            parentDocumentTransferCartLineItem.ProductSelectedAttributeOption = string.Empty;
            parentDocumentTransferCartLineItem.PackageChildren = children;
        }

        /// <summary>
        /// Reads the "DocumentTransfer" cart total, including tax or not according to the store
        /// setting, and stores the badge string that CartCheckingValidation later parses.
        /// </summary>
        private void UpdateCartBadgeQuantity()
        {
            var includeTax = Settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax;
            var totalPrice = _cart.GetCartInformation("DocumentTransfer", includeTax).TotalLineItem;
            CartBadgeQuantity = _cart.GetCartBadgeItemQuantity(totalPrice);
        }

        private void DismissCartCommandFunction()
        {
            // DocumentTransfer is marked as the current popup before visibility changes, so
            // CloseDocumentTransferOrderView will act afterwards.
            CurrentBottomPopup = OrderViewModelBottomPopup.DocumentTransfer;
            RunInForeground(() =>
            {
                IsPopupWindowVisible = false;
                IsPopupVisible = true;
            }, false);
        }

        private void ClearCartCommandFunction()
        {
            // Clearing the cart and refreshing the badge run in the background, while the flags
            // below change at once without waiting for that work.
            RunInBackground(() =>
            {
                _cart.ClearCartItems("DocumentTransfer");
                UpdateCartBadgeQuantity();
            }, false, false);
            IsPopupWindowBackgroudDismissEnable = true;
            IsDocumentTransferVisible = false;
            IsPopupWindowVisible = false;
            IsCartEmpty = false;
        }

        private void CartCheckingValidation()
        {
            // An empty badge counts as zero. Convert.ToInt32 throws on text that is not numeric.
            var finalQuantity = CartBadgeQuantity.IsNullOrEmpty() ? 0 : Convert.ToInt32(CartBadgeQuantity);

            // A non-empty cart with no popup open shows the popup window after a 50 ms delay, with
            // background dismissal turned off.
            if (finalQuantity != 0 && !IsPopupVisible)
            {
                RunInForeground(async () =>
                {
                    await Task.Delay(50);
                    
                    IsPopupWindowBackgroudDismissEnable = false;
                    IsCartEmpty = true;
                    IsPopupWindowVisible = true;
                }, false);
            }

            // An empty cart while the transfer view is still showing hides that view and turns
            // background dismissal back on.
            if (finalQuantity == 0 && IsDocumentTransferVisible && !IsPopupVisible)
            {
                IsPopupWindowBackgroudDismissEnable = true;
                IsDocumentTransferVisible = false;
            }
        }

        private void CloseDocumentTransferOrderView()
        {
            // Closes this view only while DocumentTransfer is the current popup, for example after
            // DismissCartCommandFunction has set it.
            if (CurrentBottomPopup == OrderViewModelBottomPopup.DocumentTransfer)
            {
                RunInForeground( async() =>
                {
                    await Navigation.Close(this);
                }, false);
            }
        }

        /// <summary>
        /// Recomputed on each read and a new collection each time, so the bound view updates only
        /// when a change for this property is raised.
        /// </summary>
        public ObservableCollection<TaxItemViewModel> TaxNameAndTaxRates => CalculateTaxSummary().ToObservableCollection();

        public IList<TaxItemViewModel> CalculateTaxSummary()
        {
            return GetTaxSummary();
        }

        /// <summary>
        /// Package parents add their PackageItems instead of themselves, and items with a null or
        /// empty TaxName are dropped. For example, a parent with two "GST" children plus a
        /// standalone "GST" item gives one key holding three items.
        /// </summary>
        private IDictionary<string, IList<LineItemViewModel>> GetTaxClassGrouping()
        {
            Dictionary<string, IList<LineItemViewModel>> itemCategoryAccountLookup = new Dictionary<string, IList<LineItemViewModel>>();

            foreach (LineItemViewModel item in Items)
            {
                if (item.IsPackageParent)
                {
                    var packageItems = item.PackageItems;

                    foreach (LineItemViewModel packageItem in packageItems)
                    {
                        string itemKey = packageItem.TaxName;

                        if (!string.IsNullOrEmpty(itemKey))
                        {
                            if (itemCategoryAccountLookup.ContainsKey(itemKey))
                            {
                                itemCategoryAccountLookup[itemKey].Add(packageItem);
                            }
                            else
                            {
                                itemCategoryAccountLookup.Add(itemKey, new List<LineItemViewModel> { packageItem });
                            }
                        }
                    }
                }    
                else
                {
                    string itemKey = item.TaxName;

                    if (!string.IsNullOrEmpty(itemKey))
                    {
                        if (itemCategoryAccountLookup.ContainsKey(itemKey))
                        {
                            itemCategoryAccountLookup[itemKey].Add(item);
                        }
                        else
                        {
                            itemCategoryAccountLookup.Add(itemKey, new List<LineItemViewModel> { item });
                        }
                    }
                }
            }

            return itemCategoryAccountLookup;
        }

        /// <summary>
        /// Produces one entry per tax name in dictionary enumeration order, or an empty list when
        /// no item has a tax name.
        /// </summary>
        private IList<TaxItemViewModel> GetTaxSummary()
        {
            List<TaxItemViewModel> taxNameAndTaxRatesMap = new List<TaxItemViewModel>();

            IDictionary<string, IList<LineItemViewModel>> itemCategoryAccountLookup = GetTaxClassGrouping();

            if (itemCategoryAccountLookup.IsNullOrEmpty())
            {
                return taxNameAndTaxRatesMap;
            }

            foreach (KeyValuePair<string, IList<LineItemViewModel>> actCatToBeDisplayed in itemCategoryAccountLookup)
            {
                string categoryAccount = actCatToBeDisplayed.Key;

                if (!string.IsNullOrEmpty(categoryAccount))
                {
                    // Tax is what each tax-inclusive total adds over its plain total. For example,
                    // 106 vs 100 and 53 vs 50 give 9.
                    decimal sumOfTaxes = actCatToBeDisplayed.Value.Sum(x => x.TaxInclusiveTotal - x.Total);

                    taxNameAndTaxRatesMap.Add(new TaxItemViewModel
                    {
                        TaxName = categoryAccount,
                        SumOfTaxes = sumOfTaxes,
                        CurrencySymbol = CurrencySymbol,
                    });
                }
            }

            return taxNameAndTaxRatesMap;
        }

        /// <summary>
        /// Invoice data indexed by IdForView when an approval item is tapped.
        /// </summary>
        private List<CreditApprovalDataItemViewModel> _creditApprovalItemData;
        public List<CreditApprovalDataItemViewModel> CreditApprovalItemData {
            get => _creditApprovalItemData;
            set
            {
                if (Equals(CreditApprovalItemData, value)) return;
                _creditApprovalItemData = value;
                // The tap command reads this list, so its binding is refreshed along with the
                // list.
                RaisePropertyChanged(() => SelectCreditApprovalItemCommand);
                RaisePropertyChanged(() => CreditApprovalItemData);
            }
        }
        private ObservableCollection<CreditApprovalItemViewModel> _creditApprovalItems;
        
        public ObservableCollection<CreditApprovalItemViewModel> CreditApprovalItems {
            get => _creditApprovalItems;
            set
            {
                if (Equals(CreditApprovalItems, value)) return;
                _creditApprovalItems = value;
                RaisePropertyChanged(() => CreditApprovalItems);
            }
        }

        private string _creditLimitText;
        public string CreditLimitText {
            get => _creditLimitText;
            set
            {
                if (string.Equals(_creditLimitText, value, StringComparison.Ordinal)) return;
                _creditLimitText = value;
                RaisePropertyChanged(() => CreditLimitText);
            }
        }
        private string _creditTermText;
        
        public string CreditTermText {
            get => _creditTermText;
            set
            {
                if (string.Equals(_creditTermText, value, StringComparison.Ordinal)) return;
                _creditTermText = value;
                RaisePropertyChanged(() => CreditTermText);
            }
        }
        private string _exceededCreditLimit;
        
        public string ExceededCreditLimit {
            get => _exceededCreditLimit;
            set
            {
                if (string.Equals(_exceededCreditLimit, value, StringComparison.Ordinal)) return;
                _exceededCreditLimit = value;
                RaisePropertyChanged(() => ExceededCreditLimit);
            }
        }
        private string _averagePaymentTimelinessText;
        
        public string AveragePaymentTimelinessText {
            get => _averagePaymentTimelinessText;
            set
            {
                if (string.Equals(_averagePaymentTimelinessText, value, StringComparison.Ordinal)) return;
                _averagePaymentTimelinessText = value;
                RaisePropertyChanged(() => AveragePaymentTimelinessText);
            }
        }
        private bool _isAveragePaymentTimelinessLate;
        
        public bool IsAveragePaymentTimelinessLate {
            get => _isAveragePaymentTimelinessLate;
            set
            {
                if (_isAveragePaymentTimelinessLate == value) return;
                _isAveragePaymentTimelinessLate = value;
                RaisePropertyChanged(() => IsAveragePaymentTimelinessLate);
            }
        }

        private bool _isCreditApprovalLoading;
        public bool IsCreditApprovalLoading {
            get => _isCreditApprovalLoading;
            set
            {
                if (_isCreditApprovalLoading == value) return;
                _isCreditApprovalLoading = value;
                RaisePropertyChanged(() => IsCreditApprovalLoading);
            }
        }

        private bool _isCreditLimitCollapsing;
        public bool IsCreditLimitCollapsing {
            get => _isCreditLimitCollapsing;
            set
            {
                if (_isCreditLimitCollapsing == value) return;
                _isCreditLimitCollapsing = value;
                // The toggle command is re-raised with the flag. Each read of that command creates
                // a new instance.
                RaisePropertyChanged(() => ToggleLocationVisibilityCommand);
                RaisePropertyChanged(() => IsCreditLimitCollapsing);
            }
        }

        private bool _isExceededCreditLimitExceeded;
        public bool IsExceededCreditLimitExceeded {
            get => _isExceededCreditLimitExceeded;
            set
            {
                if (_isExceededCreditLimitExceeded == value) return;
                _isExceededCreditLimitExceeded = value;
                RaisePropertyChanged(() => IsExceededCreditLimitExceeded);
            }
        }

        /// <summary>
        /// Evaluated on every read. It needs a status slug the service accepts and the
        /// "approve_sales_orders" permission.
        /// </summary>
        public bool IsCreditApprovalEnabled => _creditApprovalService.IsCreditApproval(InitialParameter.Order.StatusSlug) && Session.CurrentUser.Can("approve_sales_orders");

        public ICommand SelectCreditApprovalItemCommand {
            // A new command is built on each read. The tapped item's IdForView must be a valid
            // index into CreditApprovalItemData, whose invoice opens in a new OrderViewModel.
            get => new Command<Syncfusion.ListView.XForms.ItemTappedEventArgs>((item) =>
            {
                if (item.ItemData is CreditApprovalItemViewModel creditApprovalItem)
                    Navigation.Navigate<OrderViewModel, OrderParameter>(new OrderParameter {
                        Order = CreditApprovalItemData[creditApprovalItem.IdForView].Invoice
                    });
            });
        }

        public ICommand ToggleLocationVisibilityCommand => new Command(() => { IsCreditLimitCollapsing = !IsCreditLimitCollapsing; });

        /// <summary>
        /// Does nothing for an order without a user or when credit approval is off. Otherwise it
        /// starts two background tasks, approvals and user credit, whose order of completion is not
        /// coordinated.
        /// </summary>
        public void InitializeCreditApproval()
        {
            if(!InitialParameter.Order.UserId.HasValue)
                return;
            
            if (!IsCreditApprovalEnabled)
                return;
            
            RunInBackground(async () =>
            {
                // The key is built from the user id, and Run is also given CurrentSupplier, so the
                // fetch is throttled separately per supplier and user with a limit of 30.
                var key = string.Format(FetchAndCacheCreditApprovalCooldownKey, InitialParameter.Order.UserId ?? 0);
                await _cooldownService.Run(CurrentSupplier, key, async () =>
                {
                    await _creditApprovalService.FetchAndCacheCreditApprovalsAsync(Session.Supplier, InitialParameter.Order.UserId ?? 0);
                }, 30);

                // Approvals are read from the service after the Run call, whether or not the fetch
                // inside it ran.
                var items =
                    _creditApprovalService.GetCreditApprovals(Session.Supplier, InitialParameter.Order.UserId ?? 0);
                IsCreditApprovalLoading = false;
                // Appends to the existing list without raising a change for
                // CreditApprovalItemData.
                CreditApprovalItemData.AddRange(items);
                SetCreditApprovalInvoicesUI(items);
            });
            
            RunInBackground(async () =>
            {
                var user = await TryGetLatestUserDataAsync(InitialParameter.Order.UserId ?? 0);
                SetUserRelatedUI(user, InitialParameter.Order.CurrencySymbol);
            });
        }

        private void SetCreditApprovalInvoicesUI(List<CreditApprovalDataItemViewModel> items)
        {
            var (timeliness, averageDays) = _creditApprovalService.GetAveragePaymentTimelinessTextAndAverageDays(items);
            AveragePaymentTimelinessText = timeliness;
            // An average of 3 days marks payment as late, while 0 or fewer does not.
            IsAveragePaymentTimelinessLate = averageDays > 0;
            var creditApprovalItems = _creditApprovalService.ToCreditApprovalItems(items, InitialParameter.Order.CurrencySymbol);
            // Approval items are shown newest invoice date first.
            CreditApprovalItems = creditApprovalItems.OrderByDescending(item => item.InvoiceDocumentDate)
                .ToObservableCollection();
        }

        private void SetUserRelatedUI(WpUser user, string currencySymbol)
        {
            // Uses the term code when present. Otherwise terms above 1 use the plural format, and
            // 0 or 1 use the singular one.
            string creditTermText = !string.IsNullOrEmpty(user.CreditTermCode) ?
                user.CreditTermCode :
                user.CreditTerms > 1 ?
                    string.Format(AppResource.VariableDays, user.CreditTerms) :
                    string.Format(AppResource.VariableDay, user.CreditTerms);

            CreditLimitText = _creditApprovalService.GetCreditLimitText(user.Outstanding, user.CreditLimit, currencySymbol);
            CreditTermText = creditTermText;
            // For example, outstanding 1200 against a limit of 1000 flags the limit as exceeded
            // and shows 200. Otherwise the amount shown is 0.
            IsExceededCreditLimitExceeded = user.Outstanding > user.CreditLimit;
            ExceededCreditLimit = CurrencyUtil.GetValueWithCurrency(
                IsExceededCreditLimitExceeded ?
                    (user.Outstanding - user.CreditLimit) :
                    0,
                currencySymbol
            );
        }
        
        /// <summary>
        /// Returns a new list holding only lines with quantity above 0, and an empty list, not
        /// null, for null or empty input.
        /// </summary>
        private List<WpLineItem> ExcludeZeroQuantityLineItem(List<WpLineItem> lineItems)
        {
            var lineItemList = new List<WpLineItem>();

            if (lineItems.IsNullOrEmpty()) return lineItemList;
            
            foreach (var lineItem in lineItems)
            {
                if (lineItem.Quantity > 0)
                    lineItemList.Add(lineItem);
            }

            return lineItemList;
        }

        private OrderViewModelBottomPopup _currentBottomPopup;
        public OrderViewModelBottomPopup CurrentBottomPopup
        {
            get => _currentBottomPopup;
            set
            {
                if (_currentBottomPopup == value)
                    return;

                _currentBottomPopup = value;
                // Bindings on the close-all command and the popup name are refreshed whenever the
                // popup type changes.
                RaisePropertyChanged(() => CloseAllOrderViewsPageCommand);
                RaisePropertyChanged(() => CurrentBottomPopupString);
                RaisePropertyChanged(() => CurrentBottomPopup);
            }
        }
        
        public string CurrentBottomPopupString => CurrentBottomPopup.ToString();

        public void OpenBottomPopup(OrderViewModelBottomPopup type)
        {
            // The type is set before visibility so the popup opens showing the right content.
            CurrentBottomPopup = type;
            IsPopupVisible = true;
        }

        public async Task ViewItemPriceHistoryAsync(LineItemViewModel lineItemViewModel)
        {
            await _lineItemPriceExecutor.ViewPriceHistoryAsync(lineItemViewModel);
        }
        
        public void InitializeDocumentLevelIncoterm()
        {
            // Copies the order's incoterm type and route into the document-level properties.
            var order = InitialParameter.Order;

            var documentLevelIncotermType = order.IncotermType;
            var documentLevelIncotermFrom = order.IncotermFrom;
            var documentLevelIncotermTo = order.IncotermTo;

            DocumentLevelIncotermType = documentLevelIncotermType;
            DocumentLevelIncotermFrom = documentLevelIncotermFrom;
            DocumentLevelIncotermTo = documentLevelIncotermTo;
        }

        public ICommand FillInRemainingForTransferCommand => new Command(FillInRemainingForTransfer);
        public ICommand AddToCartForTransferCommand => new Command(AddToCartForTransfer);

        private void FillInRemainingForTransfer()
        {
            // Sets each transfer quantity to everything still untransferred.
            foreach (var item in TransferItems)
                item.QuantityToBeTransferred = item.UntransferredQuantity;
        }

        private void AddToCartForTransfer()
        {
            // Adds every transfer item, passing true, and opens the cart once after the loop.
            foreach (var item in TransferItems)
                AddToCart(item, true);
            
            GoToCart();
        }

        private void InitializeDocumentTransfer()
        {
            var order = InitialParameter.Order;
            // Counts as a sales order only when document transfer is enabled and the type slug
            // matches.
            IsSalesOrder = IsDocumentTransferEnable && GetIsSalesOrder(order);
        }

        private bool GetIsSalesOrder(WpOrder order)
        {
            // Each of these checks compares the document type slug against one fixed value.
            return GetIsDocumentTypeSlugMatched(order, "sales_order");
        }

        private bool GetIsPurchaseOrder(WpOrder order)
        {
            return GetIsDocumentTypeSlugMatched(order, "purchase_order");
        }

        private bool GetIsGoodsReceivedNoteOrder(WpOrder order)
        {
            return GetIsDocumentTypeSlugMatched(order, "goods_received");
        }
    }
}
