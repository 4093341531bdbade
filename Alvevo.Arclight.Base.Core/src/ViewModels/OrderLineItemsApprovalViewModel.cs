/*
 * Shows the line items of an order that need a price or purchase-limit decision, lets the user
 * approve or reject them, and places the updated order again. Two paths are chosen by
 * IsVersion2Enabled. The version 1 path builds DiscountApprovalItemViewModel rows from the order
 * and tracks a Status per row. The version 2 path builds LineItemViewModel rows through the order
 * integrity service and keeps only rows whose price is pending approval. Initialize builds the
 * rows, refreshes products and purchase limits, then rebuilds them. Confirm writes the decisions
 * into the order, places it through the transaction manager, and HandleTransactionResultAsync
 * reports the outcome.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;

using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Humanizer;
using PropertyChanged;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    /// <summary>
    /// The order under review comes from InitialParameter (an OrderParameter); nearly every member
    /// reads it, so it must be set before Initialize runs.
    /// </summary>
    public class OrderLineItemsApprovalViewModel : BasePriceViewModel<OrderParameter>
    {
        /// <summary>
        /// Analytics key under which HandleTransactionResultAsync records failed order placements.
        /// </summary>
        const string InvalidOrderKey = "Invalid order";

        readonly IBranchRepository _branchRepository;
        readonly IProductIntegrityService _productIntegrity;
        readonly IProductRepository _productRepository;
        readonly ITransactionManager _transaction;
        readonly IOrderIntegrityService _orderIntegrity;
        readonly ILineItemPriceExecutor _lineItemPriceExecutor;
        readonly ITradeAgreementService _tradeAgreement;
        readonly IPersonalizedCatalogRepository _personalizedCatalogRepository;
        readonly IPaymentMethodFactory _paymentMethodFactory;
        readonly ITradeAgreementV2Service _tradeAgreementV2;

        /// <summary>
        /// Only stores the injected services; no argument is checked for null here, so a missing
        /// registration surfaces later at first use.
        /// </summary>
        public OrderLineItemsApprovalViewModel(IBranchRepository branchRepository,
                                        IProductIntegrityService productIntegrity,
                                        IProductRepository productRepository,
                                        ITransactionManager transaction,
                                        IOrderIntegrityService orderIntegrity,
                                        ILineItemPriceExecutor lineItemPriceExecutor,
                                        ITradeAgreementService tradeAgreement,
                                        IPersonalizedCatalogRepository personalizedCatalogRepository,
                                        IPaymentMethodFactory paymentMethodFactory,
                                        ITradeAgreementV2Service tradeAgreementV2)
        {
            _branchRepository = branchRepository;
            _productIntegrity = productIntegrity;
            _productRepository = productRepository;
            _transaction = transaction;
            _orderIntegrity = orderIntegrity;
            _lineItemPriceExecutor = lineItemPriceExecutor;
            _tradeAgreement = tradeAgreement;
            _personalizedCatalogRepository = personalizedCatalogRepository;
            _paymentMethodFactory = paymentMethodFactory;
            _tradeAgreementV2 = tradeAgreementV2;
        }

        public override string Title => AppResource.PriceEditApproval;

        public bool ShouldShowUserDetails { get; set; }

        /// <summary>
        /// Builds a new wrapper around the order's user on every read; UpdateProductsPurchaseLimit
        /// reads its User to annotate purchase limits for that customer.
        /// </summary>
        public SelectedUserItemViewModel SelectedUser => SelectedUserItemViewModel.FromWpUser(this, InitialParameter.Order.User);

        /// <summary>
        /// DoNotNotify keeps the PropertyChanged weaver from raising notifications for this
        /// property; each read still returns a fresh Command.
        /// </summary>
        [DoNotNotify]
        public ICommand ShowUserDetailsCommand => new Command(ShowUserDetails);

        /// <summary>
        /// Set by ConfirmV1 around order placement so CanConfirm turns false and a second tap
        /// cannot place the order twice; ConfirmV2 does not set it.
        /// </summary>
        public bool IsBusy { get; set; }

        public string CurrencySymbol { get; set; }

        public Mode Mode => InitialParameter.Mode;

        /// <summary>
        /// The status label is shown in every mode except Confirmation.
        /// </summary>
        public bool IsOrderStatusVisible => Mode != Mode.Confirmation;

        /// <summary>
        /// A pending order shows the localized pending label instead of its raw status text; every
        /// other order shows Status as stored.
        /// </summary>
        public string OrderStatus
        {
            get
            {
                if (InitialParameter.Order.IsPendingOrder)
                {
                    return AppResource.PendingOrder;
                }

                return InitialParameter.Order.Status;
            }
        }

        /// <summary>
        /// Version 1 rows: Items holds every top-level row, and DisplayItems is what the list binds
        /// to, either the same instance or a search-filtered copy.
        /// </summary>
        public ObservableCollection<DiscountApprovalItemViewModel> Items { get; set; } = new ObservableCollection<DiscountApprovalItemViewModel>();

        public ObservableCollection<DiscountApprovalItemViewModel> DisplayItems { get; set; } = new ObservableCollection<DiscountApprovalItemViewModel>();

        /// <summary>
        /// Version 2 rows: LineItems holds the rows awaiting price approval, and DisplayLineItems
        /// is the bound, possibly filtered, view of them.
        /// </summary>
        public ObservableCollection<LineItemViewModel> LineItems { get; set; } = new ObservableCollection<LineItemViewModel>();

        public ObservableCollection<LineItemViewModel> DisplayLineItems { get; set; } = new ObservableCollection<LineItemViewModel>();

        /// <summary>
        /// Every line item of the order in the version 1 path, children included; purchase-limit
        /// totals look up all entries for a product id here.
        /// </summary>
        public IList<WpLineItem> OrderItems { get; set; }

        /// <summary>
        /// Child line items of bundles and composites, kept apart so parent rows can gather them
        /// and the row builders can receive them.
        /// </summary>
        public IEnumerable<WpLineItem> ChildItems { get; set; }

        /// <summary>
        /// Both sums read only Items, which only the version 1 path fills, so they stay zero while
        /// the version 2 path is in use.
        /// </summary>
        public decimal ItemCount => Items.Sum(i => i.Quantity);

        public decimal Total => Items.Sum(i => i.Total);

        public string CreatedBy { get; set; }

        public string CreatedAt { get; set; }

        /// <summary>
        /// A fresh command on each read that opens the detail screen for the tapped version 1 row.
        /// </summary>
        public ICommand SelectItemCommand => new Command<DiscountApprovalItemViewModel>(item =>
        {
            SelectItem(item);
        });

        /// <summary>
        /// CanExecute reads CanConfirm. Because a fresh command is built on each read, raising a
        /// change for ConfirmCommand makes the binding fetch a new command and re-check CanConfirm.
        /// </summary>
        public ICommand ConfirmCommand => new Command(() =>
        {
            Confirm();
        }, () => CanConfirm);

        /// <summary>
        /// Version 1 needs every row to have left Respond and no placement running. Version 2 needs
        /// at least one row with a non-null approve or reject choice. HasValue is tested, so an
        /// explicit false also enables the button. For example, with two rows where one has
        /// IsRejectedSelected = false and the other has both null, the result is true.
        /// </summary>
        public bool CanConfirm
        {
            get
            {
                if (!IsVersion2Enabled)
                {
                    return Items.All(i => i.Status != LineItemStatus.Respond) && !IsBusy;
                }

                if (LineItems.IsNullOrEmpty())
                {
                    return false;
                }

                if (LineItems.Any(i => i.IsApprovedSelected.HasValue || i.IsRejectedSelected.HasValue))
                {
                    return !IsBusy;
                }

                return false;
            }
        }

        public string SearchText { get; set; }

        public bool IsSearching { get; set; }

        /// <summary>
        /// Runs Search with the current SearchText; the command has no CanExecute condition.
        /// </summary>
        public ICommand SearchCommand => new Command(() =>
        {
            Search();
        });

        /// <summary>
        /// True only when the cart settings enable delayed document upload and the session is
        /// online.
        /// </summary>
        public bool ShouldDelayedUploadDocuments =>
            Settings.CloudSettings.SettingsCart.EnableDelayedUploadDocuments && !Session.IsOfflineMode;

        /// <summary>
        /// Defaults to true, selecting the version 2 path in UpdateItems, CanConfirm and Confirm;
        /// it is a settable property, so those checks re-read it on every call.
        /// </summary>
        public bool IsVersion2Enabled { get; set; } = true;

        /// <summary>
        /// Subscribes first, then does all loading in the background and returns a completed task
        /// at once. Rows are built from cached data first and rebuilt after fresh products and
        /// purchase limits have been fetched.
        /// </summary>
        public override Task Initialize()
        {
            SubscribeToEvents();
            RunInBackground(async () =>
            {
                var order = InitialParameter.Order;
                // The order's own currency symbol wins; the settings symbol is only a fallback
                // when the order has none.
                CurrencySymbol = order.CurrencySymbol ?? Settings.CurrencySymbol;
                // Two-line creator label: the name, then the email on the next line.
                CreatedBy = $"{order.CreatedByName}\n{order.CreatedByEmail}";
                CreatedAt = order.GetCreatedAtDateTimeString();
                // Annotates purchase limits from cached products before the first build, so the
                // first rows already carry limit data.
                UpdateProductsPurchaseLimit(order);
                UpdateItems(order);

                // The second UpdateItems picks up the products and purchase limits this fetch has
                // just cached.
                await ReloadProductsInOrderAsync(order);
                UpdateItems(order);
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Closes this screen when the order-placed message is broadcast. The key must match the
        /// one removed in UnsubscribeFromEvents exactly, or the handler stays registered.
        /// </summary>
        protected override void SubscribeToEvents()
        {
            MessagingCenter.Subscribe<object>(this, "ShouldCloseViewsAfterPlacingOrder", async (sender) =>
            {
                await Navigation.Close(this);
            });
        }

        protected override void UnsubscribeFromEvents()
        {
            MessagingCenter.Unsubscribe<object>(this, "ShouldCloseViewsAfterPlacingOrder");
        }

        /// <summary>
        /// Search calls this without an order, so the version 1 path filters the existing rows
        /// instead of rebuilding them.
        /// </summary>
        void UpdateItems(WpOrder order = default(WpOrder))
        {
            if (IsVersion2Enabled)
            {
                UpdateItemsV2();
                return;
            }

            UpdateItemsV1(order);
        }

        /// <summary>
        /// Rebuilds only when not searching and an order is given; in any other case it filters the
        /// existing Items by SearchText.
        /// </summary>
        void UpdateItemsV1(WpOrder order = default(WpOrder))
        {

           
            if (IsSearching == false && order != default(WpOrder))
            {
                OrderItems = order.LineItems;
                // Deferred query over OrderItems; ToItemViewModel enumerates it again for each
                // parent row.
                ChildItems = OrderItems.Where(c => c.IsChild);
                // Children are skipped here because ToItemViewModel adds them under their parent
                // row; the document type name comes from the order's slug and feeds the price
                // status check.
                Items = OrderItems.Where(c => !c.IsChild).Select(x => ToItemViewModel(x, DocumentTypeUtil.GetDocumentTypeNameFromSlug(order.DocumentTypeSlug))).ToObservableCollection();
                DisplayItems = Items;

                // Each row reports its Status changes so the confirm button re-checks whether all
                // rows have been answered.
                foreach (var item in Items)
                {
                    this.OnChanged(item, () => item.Status, action: () => {
                        RaisePropertyChanged(() => CanConfirm);
                        RaisePropertyChanged(() => ConfirmCommand);
                    });
                }
            }
            else
            {
                // Lowercases SearchText in place, so the bound text box also shows the lowercase
                // form; matching on name or SKU is case-insensitive.
                SearchText = SearchText.ToLower();

                DisplayItems = Items.Where(i => i.ProductDisplayName.ToLower().Contains(SearchText) || i.ProductSku.ToLower().Contains(SearchText)).ToObservableCollection();
            }
            
        }

        /// <summary>
        /// While searching, an empty LineItems leaves nothing to filter, so the method returns
        /// before touching DisplayLineItems.
        /// </summary>
        void UpdateItemsV2()
        {
            if (IsSearching && LineItems.IsNullOrEmpty())
                return;

            if (!IsSearching)
            {
                UpdateItemsBasedOnOrder();
            }
            else
            {
                SearchText = SearchText.ToLower();
                DisplayLineItems = LineItems.Where(i => i.ProductDisplayName.ToLower().Contains(SearchText) ||
                i.ProductSku.ToLower().Contains(SearchText)).ToObservableCollection();
            }
        }

        /// <summary>
        /// Builds the version 2 rows from InitialParameter.LineItems rather than the order itself,
        /// and needs InitialParameter.ParentOrder. If either is missing, or if sorting yields
        /// nothing, the method returns and the earlier collections stay as they were.
        /// </summary>
        void UpdateItemsBasedOnOrder()
        {
            var parentOrder = InitialParameter.ParentOrder;
            if (parentOrder == null)
                return;

            IList<WpLineItem> initialorderItems = InitialParameter.LineItems;

            if (initialorderItems.IsNullOrEmpty())
                return;

            // ToList captures the children once, so each row conversion below reads a fixed list.
            ChildItems = initialorderItems.Where(c => c.IsChild).ToList();
            var orderItems = initialorderItems.Where(c => !c.IsChild).ToList();

            var itemVms = new List<LineItemViewModel>();

            // Branches are loaded once for the supplier and shared by every row conversion.
            var allBranches = _branchRepository.GetBranches(CurrentSupplier);

            foreach (var lineItem in orderItems)
            {
                var itemVm = ToLineItemViewModel(lineItem, allBranches, parentOrder);

                itemVms.Add(itemVm);
            }

            // Row order follows the parent order's sorting method.
            var sortedItems = GetSortedItemViewModels(itemVms, parentOrder);

            if (sortedItems.IsNullOrEmpty())
            {
                return;
            }

            var lineItems = new ObservableCollection<LineItemViewModel>();
            foreach (var sortedItem in sortedItems)
            {
                // Rows without a pending price are dropped, so the user can act only on prices
                // that await a decision; each kept row reports changes to its approval button.
                if (sortedItem.IsPricePendingApproval())
                {
                    this.OnChanged(sortedItem, () => sortedItem.IsPriceApprovalButtonSelected, action: () => {
                        RaisePropertyChanged(() => CanConfirm);
                        RaisePropertyChanged(() => ConfirmCommand);
                    });
                    lineItems.Add(sortedItem);
                }
            }

            // Both properties get the same new collection; they diverge only when a search assigns
            // a filtered copy to DisplayLineItems.
            LineItems = lineItems;
            DisplayLineItems = LineItems;
        }

        /// <summary>
        /// Reads parentOrder.SortingMethod without a null check, so callers must pass a parent
        /// order; UpdateItemsBasedOnOrder returns earlier when it has none.
        /// </summary>
        List<LineItemViewModel> GetSortedItemViewModels(
            List<LineItemViewModel> limeItemVms,
            OrderViewModel parentOrder = default(OrderViewModel))
        {
            return _orderIntegrity.GetSortedItemViewModels(limeItemVms, parentOrder.SortingMethod);
        }

        /// <summary>
        /// When parentOrder is null, every order-level flag passed below falls back to false.
        /// </summary>
        LineItemViewModel ToLineItemViewModel(
            WpLineItem lineItem,
            IList<WpBranch> branches = default(IList<WpBranch>),
            OrderViewModel parentOrder = default(OrderViewModel))
        {
            return _orderIntegrity.ToLineItemViewModel(
                  CurrentSupplier,
                  parentOrder,
                  Mode,
                  parentOrder?.IsSalesReturnOrder ?? false,
                  parentOrder?.IsRedeemMode ?? false,
                  CanViewPrice,
                  parentOrder?.IsRewardAvailable ?? false,
                  parentOrder?.IsPriceAvailableSalesReturn ?? false,
                  parentOrder?.ShouldShowPricesRelatedInformation ?? false,
                  CurrencySymbol,
                  lineItem,
                  ChildItems,
                  branches
                  );
        }

        /// <summary>
        /// The product comes from the line item or, failing that, from the product repository. A
        /// parent row gathers its bundle or composite children as "- " prefixed sub-rows in
        /// PackageItems. Plain rows go straight to CreateItemViewModel.
        /// </summary>
        DiscountApprovalItemViewModel ToItemViewModel(WpLineItem lineItem, string documentType)
        {
            var productId = lineItem.ProductId;
            var product = lineItem.Product ?? _productRepository.GetProduct(Session.Supplier, productId);

            if (lineItem.IsParent)
            {
                var discountVm = CreateItemViewModel(lineItem, product, documentType);
                var packageItems = new ObservableCollection<DiscountApprovalItemViewModel>();
                List<WpLineItem> childrenLineItems = new List<WpLineItem>();

                if (lineItem.IsBundleParent)
                {
                    // An unsaved package, marked by temporary child ids, links children by
                    // temporary id; a saved one links them by the parent's line item id.
                    childrenLineItems = lineItem.TemporaryBundleChildrenLineItemIds != null ? ChildItems.Where(c => c.TemporaryParentLineItemId == lineItem.TemporaryId).ToList() : ChildItems.Where(c => c.BundleParentLineItemId == lineItem.LineItemId).ToList();

                    // Bundle children are paired with bundle products by position, so the i-th
                    // matched child takes the i-th bundle product. For this to line up, ChildItems
                    // must keep the bundle definition order.
                    for (int i = 0; i < childrenLineItems.Count(); i++)
                    {
                        var bundleChildProduct = new WpProduct();
                        if (product != null)
                        {
                            bundleChildProduct = product.BundleProductDetails.BundleProducts.ElementAt(i).Product;
                        }
                        else
                        {
                            // Without the parent product, each child's product is looked up on its
                            // own by product id.
                            bundleChildProduct = _productRepository.GetProduct(Session.Supplier, childrenLineItems[i].ProductId);
                        }

                        var discountApprovalItemViewModel = CreateItemViewModel(childrenLineItems[i], bundleChildProduct, documentType);
                        discountApprovalItemViewModel.ProductDisplayName = $"- {discountApprovalItemViewModel.ProductDisplayName}";
                        packageItems.Add(discountApprovalItemViewModel);
                    }
                }
                else
                {
                    // Same linking rule as for bundles, using the composite parent id.
                    childrenLineItems = lineItem.TemporaryCompositeChildrenLineItemIds != null ? ChildItems.Where(c => c.TemporaryParentLineItemId == lineItem.TemporaryId).ToList() : ChildItems.Where(c => c.CompositeParentLineItemId == lineItem.LineItemId).ToList();

                    for (int i = 0; i < childrenLineItems.Count(); i++)
                    {
                        var compositeChildProduct = new WpProduct();
                        if (product != null)
                        {
                            // Takes the first component product that matches the child's product
                            // or variation id; a missing child product id is searched as 0. If no
                            // component matches, the loop ends with compositeChildProduct as null.
                            foreach (var component in product.CompositeProductDetails.CompositeComponents)
                            {
                                compositeChildProduct = component.Products.Where(product => product.ContainsProductOrVariationId(childrenLineItems[i].ProductId.GetValueOrDefault())).FirstOrDefault();
                                if (compositeChildProduct != null)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            compositeChildProduct = _productRepository.GetProduct(Session.Supplier, childrenLineItems[i].ProductId);
                        }
                        var discountApprovalItemViewModel = CreateItemViewModel(childrenLineItems[i], compositeChildProduct, documentType);
                        discountApprovalItemViewModel.ProductDisplayName = $"- {discountApprovalItemViewModel.ProductDisplayName}";
                        packageItems.Add(discountApprovalItemViewModel);
                    }
                }

                discountVm.PackageItems = packageItems;

                // Parent prices are rebuilt from its children when the parent carries no price of
                // its own or is priced per item. For example, with parent quantity 2, child
                // subtotals 40 and 20 and child totals 36 and 20, the regular price is 30 and the
                // unit price is 28.
                if (((lineItem.Total == 0M && lineItem.Subtotal == 0M) || product.IsPricedIndividually))
                {
                    var parentQuantity = discountVm.Quantity;
                    // A zero quantity is treated as 1 so the division below cannot divide by zero.
                    if (parentQuantity == 0)
                    {
                        parentQuantity = 1;
                    }
                    discountVm.ProductRegularPrice = childrenLineItems.Sum(c => (c.Subtotal / parentQuantity));
                    discountVm.ProductUnitPrice = childrenLineItems.Sum(c => (c.Total / parentQuantity));
                }

                return discountVm;
            }

            // Children get no row of their own here; UpdateItemsV1 already filters them out before
            // calling.
            if (lineItem.IsChild)
            {
                // Omit children from this loop due to handling above
                return default(DiscountApprovalItemViewModel);
            }

            return CreateItemViewModel(lineItem, product, documentType);
        }

        /// <summary>
        /// The site's trade agreement setting decides which purchase-limit service fills the row.
        /// </summary>
        DiscountApprovalItemViewModel CreateItemViewModel(WpLineItem lineItem, WpProduct product, string documentType)
        {
            if (!IsTradeAgreementV2Enabled)
            {
                return CreateItemViewModelV1(lineItem, product, documentType);
            }

            return CreateItemViewModelV2(lineItem, product, documentType);
        }

        /// <summary>
        /// First resolves the attribute label, option and variation for display and limit checks,
        /// then works out the row's status, its price status and its purchase-limit status.
        /// </summary>
        DiscountApprovalItemViewModel CreateItemViewModelV1(WpLineItem lineItem, WpProduct product, string documentType)
        {
            var selectedProductAttribute = lineItem.GetFirstAttributeOptionNameFromMeta();
            var productAttributeOptionName = string.Empty;
            var productSelectedAttributeOption = string.Empty;
            WpVariation variation = null;

            // Attribute data is resolved only when the line item meta names an attribute;
            // otherwise label and option stay empty and no variation is found, so Barcode and the
            // limit lookup get no variation.
            if (selectedProductAttribute is not null)
            {
                var lineItemMeta = lineItem.GetLineItemMetaBasedOnKey(selectedProductAttribute);
                productAttributeOptionName = lineItemMeta?.Label;
                productSelectedAttributeOption = lineItemMeta?.Value;

                // For a child with a known product, the product's allowed variation and the first
                // option of its first visible attribute replace what the meta says.
                if (lineItem.IsChild && product != null)
                {
                    var productAttribute = _productIntegrity.GetFirstVisibleProductAttribute(product);
                    if (productAttribute != null)
                    {
                        variation = product.AllowedVariation;
                        productSelectedAttributeOption = productAttribute.Options.FirstOrDefault();
                        productAttributeOptionName = productAttribute?.Name;
                    }
                }
                else if (product != null && lineItemMeta == null)
                {
                    var productAttribute = _productIntegrity.GetFirstVisibleProductAttribute(product);

                    if (productAttribute != null)
                    {
                        variation = product.Variations?.FirstOrDefault(variation => variation.Id == lineItem.ProductId);
                        var attribute = variation?.Attributes?.FirstOrDefault(attribute => attribute.Id == productAttribute.Id);
                        productAttributeOptionName = attribute?.Name;
                        productSelectedAttributeOption = attribute?.Option;
                    }
                }
                else if (lineItem.IsGenericProduct())
                {
                    productAttributeOptionName = lineItem.GetGenericProductUom();
                    productSelectedAttributeOption = lineItem.GetGenericProductUom();
                }
                else
                {
                    // Otherwise the meta's label and option are kept and only the variation is
                    // looked up.
                    variation = product.Variations.FirstOrDefault(variation => variation.Id == lineItem.ProductId);
                }
            }

            var statusEnum = lineItem.GetLineItemStatus();
            // Only PendingApproval maps to Respond, which marks a row the user still has to
            // answer; every other stored status shows as Default.
            var status = statusEnum == LineItemStatus.PendingApproval ? LineItemStatus.Respond : LineItemStatus.Default;
            var priceApprovalStatus = LineItemStatus.Default;
            var purchaseLimitApprovalStatus = LineItemStatus.Default;

            string purchaseLimitValue = string.Empty;
            string purchaseLimitValueMode = string.Empty;
            decimal purchaseLimitCurrentPurchasedValue = default;
            decimal purchaseLimitRequestedValue = default;

            if (status == LineItemStatus.Respond)
            {
                // The current unit price is passed as the edited price, so the executor judges
                // whether that price itself needs approval.
                priceApprovalStatus = _lineItemPriceExecutor.GetStatusForLineItem(variation: variation,
                                                                                  editedPrice: lineItem.UnitPrice,
                                                                                  documentType: documentType, isPriceEditedOrTrue: true, lineItemViewModel: null);

                // A variation id of 0 is passed when the row has no variation.
                var appliedPurchaseLimitRule = _tradeAgreement.GetAppliedPurchaseLimitRule(product, variation?.Id ?? 0);

                if (product != null && appliedPurchaseLimitRule != null)
                {
                    // Totals include every order line with the same product id, children included,
                    // because OrderItems holds all lines.
                    var orderItems = OrderItems.Where(i => i.ProductId == lineItem.ProductId);

                    if (!orderItems.IsNullOrEmpty())
                    {
                        // Quantity mode sums quantities; volume, weight and price modes multiply
                        // each quantity by that measure. For example, lines of quantity 3 and 2 at
                        // weight 1.5 give 7.5. An unknown mode leaves the requested value at 0.
                        switch(appliedPurchaseLimitRule.PurchaseLimitValueMode)
                        {
                            case "quantity":
                                {
                                    purchaseLimitRequestedValue = orderItems.Sum(i => i.Quantity);
                                    break;
                                }
                            case "volume":
                                {
                                    purchaseLimitRequestedValue = orderItems.Sum(i => i.Quantity * i.Volume);
                                    break;
                                }
                            case "weight":
                                {
                                    purchaseLimitRequestedValue = orderItems.Sum(i => i.Quantity * i.Weight);
                                    break;
                                }
                            case "price":
                                {
                                    purchaseLimitRequestedValue = orderItems.Sum(i => i.Quantity * i.GetUnitPriceBeforeDiscount());
                                    break;
                                }
                        }
                        purchaseLimitCurrentPurchasedValue = _tradeAgreement.GetCurrentPurchasedValue(product, variation.Id);
                        // The amount already bought is added, so the check covers the total. For
                        // example, 10 already bought plus 7.5 in this order gives 17.5.
                        purchaseLimitRequestedValue += purchaseLimitCurrentPurchasedValue;
                        purchaseLimitValue = appliedPurchaseLimitRule.PurchaseLimitValue.ToString();
                        purchaseLimitValueMode = appliedPurchaseLimitRule.PurchaseLimitValueMode;
                        purchaseLimitApprovalStatus = _tradeAgreement.GetPurchaseStatusForLineItem(
                                                                                         purchaseLimitRequestedValue,
                                                                                         lineItem.Quantity,
                                                                                         lineItem.Weight,
                                                                                         lineItem.Volume,
                                                                                         lineItem.GetUnitPriceBeforeDiscount(),
                                                                                         appliedPurchaseLimitRule,
                                                                                         statusEnum);
                    }
                }
                else
                {
                    // With no product or no rule, the purchase-limit status is the opposite of the
                    // price status. A price pending approval gives Default; any other price status
                    // gives PendingApproval. A Respond row therefore still shows one reason for
                    // review.
                    purchaseLimitApprovalStatus = priceApprovalStatus == LineItemStatus.PendingApproval ? LineItemStatus.Default : LineItemStatus.PendingApproval;
                }
            }

            // Every row starts with no approve or reject choice; for rows in Respond, the version
            // 1 flow relies on the user changing Status.
            return new DiscountApprovalItemViewModel(_productIntegrity, CanViewPrice)
            {
                LineItemId = lineItem.LineItemId.GetValueOrDefault(),
                ProductUnitPrice = lineItem.UnitPrice,
                ProductRegularPrice = lineItem.GetUnitPriceBeforeDiscount(),
                Product = product,
                ProductAttributeOptionName = productAttributeOptionName,
                ProductSelectedAttributeOption = productSelectedAttributeOption,
                CurrencySymbol = CurrencySymbol,
                ImageUrl = product?.GetSmallThumbnailImageUrl(),
                ProductDisplayName = lineItem.GetDisplayName() ?? product?.ProductDisplayName,
                ProductSku = lineItem.GetDisplaySku() ?? product?.Sku,
                Quantity = lineItem.Quantity,
                Parent = this,
                IsPackageParent = lineItem.IsParent,
                Remark = lineItem.GetLineItemRemark(),
                BatchNumber = lineItem.GetBatchNumber(),
                ProductTaxInclusiveRegularPrice = lineItem.GetTaxInclusiveUnitPriceBeforeDiscount(),
                ProductTaxInclusiveUnitPrice = lineItem.GetTaxInclusiveUnitPriceAfterDiscount(),
                ShouldDisplayPriceInclusiveOfTax = Settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax,
                TaxInclusiveTotal = lineItem.Total + lineItem.TotalTax,
                Status = status,
                IsApprovedSelected = null,
                IsRejectedSelected = null,
                LineItemStatusLabel = status.Humanize(),
                Barcode = BarcodeUtil.Normalize(variation?.Barcode),
                PriceApprovalStatus = priceApprovalStatus,
                PurchaseLimitApprovalStatus = purchaseLimitApprovalStatus,
                PurchaseLimitValue = purchaseLimitValue,
                PurchaseLimitValueMode = purchaseLimitValueMode,
                PurchaseLimitCurrentPurchasedValue = purchaseLimitCurrentPurchasedValue,
                PurchaseLimitRequestedValue = purchaseLimitRequestedValue
            };
        }

        /// <summary>
        /// Opens the committed line item screen in the background, inside the base class's
        /// EnsureSingleNavigationAsync.
        /// </summary>
        void SelectItem(DiscountApprovalItemViewModel item)
        {
            RunInBackground(async () => 
            {
                await EnsureSingleNavigationAsync(async () =>
                {
                    var committedItemParameter = GetCommittedLineItemParameter(item);
                    await Navigation.Navigate<CommittedLineItemViewModel, CommittedLineItemParameter>(committedItemParameter);
                });

            });
        }

        /// <summary>
        /// Copies only the display fields the detail screen needs from the row.
        /// </summary>
        CommittedLineItemParameter GetCommittedLineItemParameter(DiscountApprovalItemViewModel item)
        {
            return new CommittedLineItemParameter(_productIntegrity, AppConfiguration, CanViewPrice)
            {
                ProductDisplayName = item.ProductDisplayName,
                ProductSku = item.ProductSku,
                ProductRegularPrice = item.ProductRegularPrice,
                ProductUnitPrice = item.ProductUnitPrice,
                ProductAttributeOptionName = item.ProductAttributeOptionName,
                ProductSelectedAttributeOption = item.ProductSelectedAttributeOption,
                Quantity = item.Quantity,
                CurrencySymbol = item.CurrencySymbol,
                Product = item.Product,
                ShipmentDetails = item.ShipmentDetails,
            };
        }

        void Confirm()
        {
            if (IsVersion2Enabled)
            {
                ConfirmV2();
                return;
            }

            ConfirmV1();
        }
        /// <summary>
        /// Works on a clone, so InitialParameter.Order is not edited. Each non-default line that
        /// has a row gets its status meta replaced with the row's Status. The order status slug is
        /// "pending" when the payment method forces it; otherwise it is the workflow default for
        /// the current user.
        /// </summary>
        void ConfirmV1()
        {
            RunInBackground(async () =>
            {
                IsBusy = true;

                var order = InitialParameter.Order.Clone();

                foreach (var item in order.LineItems)
                {
                    // Lines already at Default status need no decision and keep their meta
                    // unchanged.
                    if (item.GetLineItemStatus() == LineItemStatus.Default)
                        continue;

                    // Items holds only top-level rows, so child lines find no match and keep their
                    // meta.
                    var status = Items.FirstOrDefault(i => i.LineItemId == item.LineItemId)?.Status;
                    if (status == null)
                        continue;

                    var meta = GetNewLineItemMeta(item, status.GetValueOrDefault());
                    item.Meta = new List<WpLineItemMeta>(meta);
                }

                var paymentMethod = _paymentMethodFactory.GetPaymentMethodFromSlug(order.PaymentMethodSlug, order.User);
                order.StatusSlug = _orderIntegrity.ShouldForcePendingStatus(paymentMethod) ? "pending" : _orderIntegrity.GetDefaultStatusSlugForOrderingFromWorkflow(Session.CurrentUser);
                var result = await _transaction.PlaceOrderAsync(order);

                await HandleTransactionResultAsync(order, result, AppResource.OrderUpdatedSuccessful);

                IsBusy = false;
            });
        }

        /// <summary>
        /// Offline, the user is told and the screen closes without placing anything. Online, the
        /// order is built from the approval choices and placed, and the result is handled. The UI
        /// update message is sent whatever the result.
        /// </summary>
        void ConfirmV2()
        {
            RunInBackground(async () =>
            {
                if (Session.IsOfflineMode || !IsOnline)
                {
                    await Dialog.AlertAsync(AppResource.OrderUpdatedFailedNoInternet, AppResource.NoInternet);
                    await Navigation.Close(this);
                    return;

                }
                var order = GetOrderBasedOnPriceApprovalStatus();
                var result = await _transaction.PlaceOrderAsync(order);

                await HandleTransactionResultAsync(order, result, AppResource.OrderUpdatedSuccessful);

                MessagingCenter.Send<object>(this, "OrderWariningMessageUpdateUi");
            });

        }

        /// <summary>
        /// Unlike ConfirmV1, this edits InitialParameter.Order in place and also updates the
        /// caller's OrderLineItems rows, so the previous screen shows the new statuses. Only lines
        /// whose price is pending approval, that have a row here and that have a true approve or
        /// reject choice are changed.
        /// </summary>
        WpOrder GetOrderBasedOnPriceApprovalStatus()
        {
            WpOrder order = InitialParameter.Order;
            IList<LineItemViewModel> orderLineItems = InitialParameter.OrderLineItems;

            foreach (var item in order.LineItems)
            {
                if (item == null || !_lineItemPriceExecutor.IsPricePendingApproval(item))
                {
                    continue;
                }
                LineItemViewModel updatedItem = LineItems.FirstOrDefault(i => i.LineItemId == item.LineItemId);

                if (updatedItem == null || !IsPriceApprovalStatusUpdateRequired(updatedItem))
                {
                    continue;
                }

                AnnotatePriceApprovalStatus(item, updatedItem);

                var remark = updatedItem.LineItemPriceApprovalRemark;
                bool shouldUpdateRemark = !string.IsNullOrEmpty(remark);
                // A remark is written only for rejected lines with a non-empty remark; remarks on
                // approved lines are ignored.
                bool isRejected = updatedItem.IsRejectedSelected.GetValueOrDefault();

                if (shouldUpdateRemark && isRejected)
                {
                    // Wrapped in a new list so item.Meta gets a separate list from the one
                    // GetNewLineItemMetaForRemark returns.
                    var meta = GetNewLineItemMetaForRemark(item, remark);
                    item.Meta = new List<WpLineItemMeta>(meta);
                }

                var selectedOrderLineItem = orderLineItems.FirstOrDefault(i => i.LineItemId == item.LineItemId);
                if (selectedOrderLineItem != null)
                {
                    selectedOrderLineItem.Status = item.GetLineItemStatus();
                    selectedOrderLineItem.LineItemStatusLabel = item.GetStatusString();
                    selectedOrderLineItem.PriceApprovalStatus = item.PriceApprovalStatus;
                    selectedOrderLineItem.PriceApprovalType = item.PriceApprovalType;

                    if (shouldUpdateRemark && isRejected)
                    {
                        selectedOrderLineItem.Remark = remark;
                        selectedOrderLineItem.RaisePropertyChanged(() => selectedOrderLineItem.HasRemark);
                    }
                }
            }

            // The order-level price approval status is recomputed from all lines after the
            // per-line edits.
            order.PriceApprovalStatus = _lineItemPriceExecutor.GetPriceApprovalStatus(order.LineItems);

            return order;
        }

        /// <summary>
        /// A false or null choice counts as no decision. So a row CanConfirm accepts because of an
        /// explicit false can still be skipped here.
        /// </summary>
        bool IsPriceApprovalStatusUpdateRequired(LineItemViewModel updatedLineItem)
        {
            bool isApproved = updatedLineItem.IsApprovedSelected.GetValueOrDefault();
            bool isRejected = updatedLineItem.IsRejectedSelected.GetValueOrDefault();

            if (isApproved || isRejected)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// If both choices are true, approval wins because it is checked first and returns.
        /// </summary>
        void AnnotatePriceApprovalStatus(WpLineItem lineItem, LineItemViewModel updatedLineItem)
        {
            bool isApproved = updatedLineItem.IsApprovedSelected.GetValueOrDefault();
            bool isRejected = updatedLineItem.IsRejectedSelected.GetValueOrDefault();

            if (isApproved)
            {
                var priceApprovalStatus = new PriceApprovalStatusModel
                {
                    Name = "Approved",
                    Slug = "approved"
                };

                lineItem.PriceApprovalStatus = priceApprovalStatus;
                lineItem.PriceApprovalType = updatedLineItem.PriceApprovalType;
                return;
            }

            if (isRejected)
            {
                var priceApprovalStatus = new PriceApprovalStatusModel
                {
                    Name = "Rejected",
                    Slug = "rejected"
                };

                lineItem.PriceApprovalStatus = priceApprovalStatus;
                lineItem.PriceApprovalType = updatedLineItem.PriceApprovalType;
            }
        }

        /// <summary>
        /// Copies the existing metas into a new list, removes the status entry that the key lookup
        /// returns, and appends the new status in kebab case; for example, PendingApproval becomes
        /// "pending-approval". Only that single looked-up entry is removed.
        /// </summary>
        IList<WpLineItemMeta> GetNewLineItemMeta(WpLineItem lineItem, LineItemStatus status)
        {
            var lineItemMetas = lineItem.Meta;
            var newLineMetas = new List<WpLineItemMeta>();

            if (!lineItemMetas.IsNullOrEmpty())
            {
                newLineMetas.AddRange(lineItemMetas);

                // Clean up previous status in metas ourselves. This is required to
                // work around a bug in ACR which adds dupllicated status in the
                // order line item meta, thus preventing us from updating the
                // status (which is required in our scenario). In ACR,
                // the update only works on the FIRST status entry
                // which is probably set to "pending". This is why
                // we have to clean it up ourselves so that the
                // new status can be updated.
                //
                // Example of ACR order line item metas with bug
                // [{status: pending}, {status: respond}, {status: respond}]
                var currentLineItemStatusMeta = lineItem.GetLineItemMetaBasedOnKey("status");
                if (currentLineItemStatusMeta != null)
                {
                    newLineMetas.Remove(currentLineItemStatusMeta);
                }
            }

            // The new status always goes at the end of the list; with no earlier metas it is the
            // only entry.
            newLineMetas.Add(new WpLineItemMeta("status", status.ToString().Kebaberize()));

            return newLineMetas;
        }

        /* This function is to add remark in line item meta which will be sent to API call.
         * When No remark is there in line item meta, it'll return line item meta with remark added in it.
         * When remark is available in line item meta, it will update remark value.
        */
        IList<WpLineItemMeta> GetNewLineItemMetaForRemark(WpLineItem lineItem, string remark)
        {
            var lineItemMetas = lineItem.Meta;
            var newLineMetas = new List<WpLineItemMeta>();

            if (lineItemMetas.IsNullOrEmpty())
            {
                newLineMetas.Add(new WpLineItemMeta("remark", remark));

                return newLineMetas;
            }

            var lineItemRemarkMeta = lineItem.GetLineItemMetaBasedOnKey("remark");

            if (lineItemRemarkMeta != null)
            {
                lineItemRemarkMeta.Value = remark;

                return lineItemMetas;
            }

            lineItemMetas.Add(new WpLineItemMeta("remark", remark));

            return lineItemMetas;
        }


        /// <summary>
        /// With no metas it returns a new list holding only the status entry; with an existing
        /// status entry it changes that entry's value in place and returns the original list.
        /// </summary>
        IList<WpLineItemMeta> GetNewLineItemMetaForStatus(WpLineItem lineItem, LineItemStatus status)
        {
            var lineItemMetas = lineItem.Meta;
            var newLineMetas = new List<WpLineItemMeta>();

            if (lineItemMetas.IsNullOrEmpty())
            {
                newLineMetas.Add(new WpLineItemMeta("status", status.ToString().Kebaberize()));

                return newLineMetas;
            }

            var lineItemStatusMeta = lineItem.GetLineItemMetaBasedOnKey("status");

            if (lineItemStatusMeta != null)
            {
                lineItemStatusMeta.Value = status.ToString().Kebaberize();

                return lineItemMetas;
            }

            newLineMetas.Add(new WpLineItemMeta("status", status.ToString().Kebaberize()));

            return newLineMetas;
        }

        /// <summary>
        /// On success, the order id fills the "{0}" slot of the message; a title selects an alert,
        /// otherwise a toast is shown, and the screen closes. An internet failure alerts and
        /// closes. Any other failure alerts the exception text, records it under InvalidOrderKey
        /// and keeps the screen open so the user can try again. If no result flag is set, nothing
        /// happens.
        /// </summary>
        async Task HandleTransactionResultAsync(WpOrder committedOrder, TransactionResult<WpOrder> result, string successfulMessage, string successfulTitle = null)
        {
            if (result.IsSuccessful)
            {
                successfulMessage = String.Format(successfulMessage, committedOrder.Id);

                if (!string.IsNullOrWhiteSpace(successfulTitle))
                {
                    await Dialog.AlertAsync(successfulMessage, successfulTitle);
                }
                else
                {
                    Dialog.ShowToast(successfulMessage);
                }

                await Navigation.Close(this);
            }
            else if (result.IsFailedDueToInternet)
            {
                await Dialog.AlertAsync(AppResource.OrderUpdatedFailedNoInternet, AppResource.NoInternet);
                await Navigation.Close(this);
            }
            else if (result.IsFailed)
            {
                var exception = result.Exception;
                await Dialog.AlertAsync(exception.Message, AppResource.Oops);
                AnalyticsServiceUtil.TrackError(Analytics, InvalidOrderKey, exception.Message);
            }
        }

        /// <summary>
        /// Non-blank text is trimmed and filtered in the background with IsSearching set; the
        /// finally block clears the flag even if filtering throws. Blank text restores the full
        /// collections at once.
        /// </summary>
        void Search()
        {
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                SearchText = SearchText.Trim();

                RunInBackground(() =>
                {
                    try
                    {
                        IsSearching = true;
                        UpdateItems();
                        IsSearching = false;
                    }
                    finally
                    {
                        IsSearching = false;
                    }
                });
            }
            else
            {
                DisplayItems = Items;
                DisplayLineItems = LineItems;
            }
        }

        /// <summary>
        /// Collects distinct product ids, with a missing id counted as 0, and fetches and caches
        /// those products. Except for direct B2C, it also fetches purchase limits for the selected
        /// customer and this order, then re-annotates the products.
        /// </summary>
        async Task ReloadProductsInOrderAsync(WpOrder order)
        {
            var productIds = order.LineItems.Select(lineItem => lineItem.ProductId ?? 0)
                .Distinct()
                .ToArray();

            await _productRepository.FetchAndCacheProductsAsync(Session.Supplier, productIds);

            if (!IsDirectB2C)
            {
                await _personalizedCatalogRepository.FetchAndCacheProductPurchaseLimitsAsync(
                    Session.Supplier,
                    Session.SelectedCustomer,
                    order.Id.ToString(),
                    productIds);
            }

            UpdateProductsPurchaseLimit(order);
        }

        /// <summary>
        /// Reads the products from the repository cache only, so results depend on what has been
        /// fetched; Initialize calls it before and after the reload.
        /// </summary>
        void UpdateProductsPurchaseLimit(WpOrder order)
        {
            var productIds = order.LineItems.Select(lineItem => lineItem.ProductId ?? 0)
                .Distinct()
                .ToArray();

            var products = _productRepository.GetProducts(Session.Supplier, productIds);

            _tradeAgreement.AnnotateProductsPurchasedLimits(Session.Supplier, SelectedUser.User, products);
        }

        /// <summary>
        /// Shows the user details popup.
        /// </summary>
        void ShowUserDetails()
        {
            ShouldShowUserDetails = true;
            IsPopupVisible = true;
        }

        /// <summary>
        /// False when any settings level on the way to the trade agreement flag is null.
        /// </summary>
        public bool IsTradeAgreementV2Enabled => Settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled ?? false;
        /// <summary>
        /// Same attribute and status resolution as version 1; only the purchase-limit figures come
        /// from the version 2 trade agreement service.
        /// </summary>
        DiscountApprovalItemViewModel CreateItemViewModelV2(WpLineItem lineItem, WpProduct product, string documentType)
        {
            var selectedProductAttribute = lineItem.GetFirstAttributeOptionNameFromMeta();
            var productAttributeOptionName = string.Empty;
            var productSelectedAttributeOption = string.Empty;
            WpVariation variation = null;
            if (selectedProductAttribute is not null)
            {
                var lineItemMeta = lineItem.GetLineItemMetaBasedOnKey(selectedProductAttribute);
                productAttributeOptionName = lineItemMeta?.Label;
                productSelectedAttributeOption = lineItemMeta?.Value;

                if (lineItem.IsChild && product != null)
                {
                    var productAttribute = _productIntegrity.GetFirstVisibleProductAttribute(product);
                    if (productAttribute != null)
                    {
                        variation = product.AllowedVariation;
                        productSelectedAttributeOption = productAttribute.Options.FirstOrDefault();
                        productAttributeOptionName = productAttribute?.Name;
                    }
                }
                else if (product != null && lineItemMeta == null)
                {
                    var productAttribute = _productIntegrity.GetFirstVisibleProductAttribute(product);

                    if (productAttribute != null)
                    {
                        variation = product.Variations?.FirstOrDefault(variation => variation.Id == lineItem.ProductId);
                        var attribute = variation?.Attributes?.FirstOrDefault(attribute => attribute.Id == productAttribute.Id);
                        productAttributeOptionName = attribute?.Name;
                        productSelectedAttributeOption = attribute?.Option;
                    }
                }
                else if (lineItem.IsGenericProduct())
                {
                    productAttributeOptionName = lineItem.GetGenericProductUom();
                    productSelectedAttributeOption = lineItem.GetGenericProductUom();
                }
                else
                {
                    variation = product.Variations.FirstOrDefault(variation => variation.Id == lineItem.ProductId);
                }
            }

            var statusEnum = lineItem.GetLineItemStatus();
            var status = statusEnum == LineItemStatus.PendingApproval ? LineItemStatus.Respond : LineItemStatus.Default;
            var priceApprovalStatus = LineItemStatus.Default;
            var purchaseLimitApprovalStatus = LineItemStatus.Default;

            string purchaseLimitValue = string.Empty;
            string purchaseLimitValueMode = string.Empty;
            decimal purchaseLimitCurrentPurchasedValue = default;
            decimal purchaseLimitRequestedValue = default;
            // Captures the product and the variation resolved above, so the limit lookups see the
            // same variation as the display.
            var dependentVariable = new TradeAgreementDependentVariableModel()
            {
                Product = product,
                Variation = variation,
            };
            if (status == LineItemStatus.Respond)
            {
                priceApprovalStatus = _lineItemPriceExecutor.GetStatusForLineItem(variation: variation,
                                                                                  editedPrice: lineItem.UnitPrice,
                                                                                  documentType: documentType, isPriceEditedOrTrue: true, lineItemViewModel: null);
                var productTradeAgreementPurchaseLimitItem = _tradeAgreementV2.GetProductTradeAgreementPurchaseLimitItem(dependentVariable);

                if (product != null && productTradeAgreementPurchaseLimitItem != null)
                {

                    // Lines for the same product id, children included; OrderItems is filled by
                    // UpdateItemsV1 before rows are built.
                    var orderItemsList = OrderItems.Where(i => i.ProductId == lineItem.ProductId)?.ToList() ?? new List<WpLineItem>();

                    if (!orderItemsList.IsNullOrEmpty())
                    {
                        var productTradeAgreementData = productTradeAgreementPurchaseLimitItem.TradeAgreementData;
                        purchaseLimitValueMode = productTradeAgreementData.PurchaseLimitMode;
                        purchaseLimitValue = productTradeAgreementData.PurchaseLimitValue.ToString();
                        purchaseLimitCurrentPurchasedValue = _tradeAgreementV2.GetCurrentPurchaseLimitValue(dependentVariable);
                        // Unlike version 1, the amount already bought is stored separately and is
                        // not added into the requested value here.
                        purchaseLimitRequestedValue += _tradeAgreementV2.GetPurchaseLimitForLineItems(dependentVariable, orderItemsList);
                        // The status is judged against the agreement's limit value and the line's
                        // stored status.
                        purchaseLimitApprovalStatus = _tradeAgreementV2.GetPurchaseLimitStatusForLineItem(dependentVariable, lineItem, productTradeAgreementData.PurchaseLimitValue, statusEnum);
                    }
                }
                else
                {
                    purchaseLimitApprovalStatus = priceApprovalStatus == LineItemStatus.PendingApproval ? LineItemStatus.Default : LineItemStatus.PendingApproval;
                }
            }

            return new DiscountApprovalItemViewModel(_productIntegrity, CanViewPrice)
            {
                LineItemId = lineItem.LineItemId.GetValueOrDefault(),
                ProductUnitPrice = lineItem.UnitPrice,
                ProductRegularPrice = lineItem.GetUnitPriceBeforeDiscount(),
                Product = product,
                ProductAttributeOptionName = productAttributeOptionName,
                ProductSelectedAttributeOption = productSelectedAttributeOption,
                CurrencySymbol = CurrencySymbol,
                ImageUrl = product?.GetSmallThumbnailImageUrl(),
                ProductDisplayName = lineItem.GetDisplayName() ?? product?.ProductDisplayName,
                ProductSku = lineItem.GetDisplaySku() ?? product?.Sku,
                Quantity = lineItem.Quantity,
                Parent = this,
                IsPackageParent = lineItem.IsParent,
                Remark = lineItem.GetLineItemRemark(),
                BatchNumber = lineItem.GetBatchNumber(),
                ProductTaxInclusiveRegularPrice = lineItem.GetTaxInclusiveUnitPriceBeforeDiscount(),
                ProductTaxInclusiveUnitPrice = lineItem.GetTaxInclusiveUnitPriceAfterDiscount(),
                ShouldDisplayPriceInclusiveOfTax = Settings.SiteMeta.Store.Meta.ShouldDisplayPricesInclusiveOfTax,
                TaxInclusiveTotal = lineItem.Total + lineItem.TotalTax,
                Status = status,
                IsApprovedSelected = null,
                IsRejectedSelected = null,
                LineItemStatusLabel = status.Humanize(),
                Barcode = BarcodeUtil.Normalize(variation?.Barcode),
                PriceApprovalStatus = priceApprovalStatus,
                PurchaseLimitApprovalStatus = purchaseLimitApprovalStatus,
                PurchaseLimitValueMode = purchaseLimitValueMode,
                PurchaseLimitValue = purchaseLimitValue,
                PurchaseLimitCurrentPurchasedValue = purchaseLimitCurrentPurchasedValue,
                PurchaseLimitRequestedValue = purchaseLimitRequestedValue,
            };
        }
    }
}
