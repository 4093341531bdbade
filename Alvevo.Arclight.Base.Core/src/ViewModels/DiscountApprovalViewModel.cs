/*
 * Displays an order's line items so each can be given a status, then resubmits the order with
 * those statuses written into line item metadata. Initialize fills the header fields and builds
 * the item view models from the order in the background. It then refreshes the cached products and
 * builds the items again. Top-level items land in Items, and package children become PackageItems
 * of their parent. Confirm is allowed only while no top-level item is in the Respond status and
 * IsBusy is false. It clones the order, rewrites each item's "status" meta, chooses a status slug,
 * places the order through the transaction manager and reports the result. IsBusy is shared
 * between Confirm, CanConfirm and the command, and it blocks a second submission.
 */
#nullable enable
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.ExtensionMethods;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Utils;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.Forms;
using Humanizer;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class DiscountApprovalViewModel : BasePriceViewModel<OrderParameter>
    {
        /// <summary>
        /// Used as the analytics error key when placing the order fails with an exception.
        /// </summary>
        const string InvalidOrderKey = "Invalid order";

        readonly IProductIntegrityService _productIntegrity;
        readonly IProductRepository _productRepository;
        readonly ITransactionManager _transaction;
        readonly IOrderIntegrityService _orderIntegrity;
        readonly IPaymentMethodFactory _paymentMethodFactory;

        /// <summary>
        /// Set to true by Confirm before its background work starts and reset in that work's
        /// finally block, so a repeated tap cannot submit twice.
        /// </summary>
        bool _IsBusy;
        string _CurrencySymbol;
        ObservableCollection<DiscountApprovalItemViewModel> _Items = new ObservableCollection<DiscountApprovalItemViewModel>();
        /// <summary>
        /// Holds the child line items from the latest UpdateItems call. ToItemViewModel searches it
        /// for each parent's children, so it must be assigned before Items is built.
        /// </summary>
        IEnumerable<WpLineItem> _ChildItems;
        string _CreatedBy;
        string _CreatedAt;

        public DiscountApprovalViewModel(
            IProductIntegrityService productIntegrity,
            IProductRepository productRepository,
            ITransactionManager transaction,
            IOrderIntegrityService orderIntegrity,
            IPaymentMethodFactory paymentMethodFactory)
        {
            _productIntegrity = productIntegrity;
            _productRepository = productRepository;
            _transaction = transaction;
            _orderIntegrity = orderIntegrity;
            _paymentMethodFactory = paymentMethodFactory;
        }

        public override string Title => AppResource.DiscountApproval;

        public bool IsBusy
        {
            get => _IsBusy;
            set
            {
                if (_IsBusy == value)
                {
                    return;
                }

                _IsBusy = value;
                // ConfirmCommand is raised as well because its getter builds a new Command; a view
                // that re-reads it gets a CanExecute that reflects the new busy state.
                RaisePropertyChanged(nameof(CanConfirm));
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        public string CurrencySymbol
        {
            get => _CurrencySymbol;
            set
            {
                if (string.Equals(_CurrencySymbol, value, StringComparison.Ordinal))
                {
                    return;
                }

                _CurrencySymbol = value;
                RaisePropertyChanged(nameof(CurrencySymbol));
            }
        }

        public Mode Mode => InitialParameter.Mode;

        /// <summary>
        /// The order status row is hidden only in Confirmation mode.
        /// </summary>
        public bool IsOrderStatusVisible => Mode != Mode.Confirmation;

        public string OrderStatus
        {
            get
            {
                // A pending order shows a localized label instead of its raw status text.
                if (InitialParameter.Order.IsPendingOrder)
                {
                    return AppResource.PendingOrder;
                }

                return InitialParameter.Order.Status;
            }
        }

        public ObservableCollection<DiscountApprovalItemViewModel> Items
        {
            get => _Items;
            set
            {
                if (Equals(Items, value))
                {
                    return;
                }

                // ItemCount, Total and CanConfirm are all computed from Items, so a replaced
                // collection must re-raise each of them.
                _Items = value;
                RaisePropertyChanged(nameof(ItemCount));
                RaisePropertyChanged(nameof(Total));
                RaisePropertyChanged(nameof(CanConfirm));
                RaisePropertyChanged(nameof(ConfirmCommand));
                RaisePropertyChanged(nameof(Items));
            }
        }

        public IEnumerable<WpLineItem> ChildItems
        {
            get => _ChildItems;
            set
            {
                if (Equals(ChildItems, value))
                {
                    return;
                }

                _ChildItems = value;
                RaisePropertyChanged(nameof(ChildItems));
            }
        }

        /// <summary>
        /// Only top-level items are summed, because package children live in each parent's
        /// PackageItems. For example, quantities 2 and 3 give 5.
        /// </summary>
        public decimal ItemCount => Items.Sum(i => i.Quantity);

        public decimal Total => Items.Sum(i => i.Total);

        public string CreatedBy
        {
            get => _CreatedBy;
            set
            {
                if (string.Equals(_CreatedBy, value, StringComparison.Ordinal))
                {
                    return;
                }

                _CreatedBy = value;
                RaisePropertyChanged(nameof(CreatedBy));
            }
        }

        public string CreatedAt
        {
            get => _CreatedAt;
            set
            {
                if (string.Equals(_CreatedAt, value, StringComparison.Ordinal))
                {
                    return;
                }

                _CreatedAt = value;
                RaisePropertyChanged(nameof(CreatedAt));
            }
        }

        /// <summary>
        /// A new command is created on every read; the selected item is passed as the command
        /// parameter.
        /// </summary>
        public ICommand SelectItemCommand => new Command<DiscountApprovalItemViewModel>((item) => SelectItem(item));

        public ICommand ConfirmCommand => new Command(() => Confirm(), () => CanConfirm);

        /// <summary>
        /// All returns true for an empty Items, so an order with no top-level items can be
        /// confirmed. Any item still in Respond blocks confirmation.
        /// </summary>
        public bool CanConfirm => Items.All(i => i.Status != LineItemStatus.Respond) && IsBusy == false;

        /// <summary>
        /// Returns at once; the loading runs in the background, so the header and items appear once
        /// that work completes.
        /// </summary>
        public override Task Initialize()
        {
            SubscribeToEvents();

            RunInBackground(async () =>
            {
                var order = InitialParameter.Order;
                CurrencySymbol = order.CurrencySymbol ?? Settings.CurrencySymbol;
                CreatedBy = string.Format("{0}\n{1}", order.CreatedByName, order.CreatedByEmail);
                CreatedAt = order.GetCreatedAtDateTimeString();

                // The first build shows items from products already on the line items or in the
                // cache. The second build, after the fetch, lets lookups through the repository
                // see the refreshed products. Each build creates new item view models.
                UpdateItems(order);

                await ReloadProductsInOrderAsync(order);

                UpdateItems(order);
            });

            return Task.CompletedTask;
        }

        protected override void SubscribeToEvents()
        {
            // Closes this view when that message arrives; UnsubscribeFromEvents must use the same
            // message key to detach it.
            MessagingCenter.Subscribe<object>(this, "ShouldCloseViewsAfterPlacingOrder", async (_) =>
            {
                await Navigation.Close(this, CancellationToken.None);
            });
        }

        protected override void UnsubscribeFromEvents()
        {
            MessagingCenter.Unsubscribe<object>(this, "ShouldCloseViewsAfterPlacingOrder");
        }
        
        void UpdateItems(WpOrder order)
        {
            // Assigned first because ToItemViewModel reads ChildItems while Items is being built.
            // This is a deferred query over order.LineItems.
            ChildItems = order.LineItems.Where(c => c.IsChild);

            // Children are filtered out here, so ToItemViewModel's null branch for child items is
            // never reached from this call.
            Items = order.LineItems.Where(c => !c.IsChild).Select(ToItemViewModel).ToObservableCollection();

            foreach (var item in Items)
            {
                // The callback re-raises CanConfirm and ConfirmCommand whenever an item's Status
                // changes, so the confirm button follows the per-item choices.
                this.OnChanged(item, () => item.Status, () =>
                {
                    RaisePropertyChanged(nameof(CanConfirm));
                    RaisePropertyChanged(nameof(ConfirmCommand));
                });
            }
        }
        
         /// <summary>
         /// The product comes from the line item, or else from the repository for the current
         /// supplier, and may be null. Parent line items also build view models for their children.
         /// </summary>
         DiscountApprovalItemViewModel ToItemViewModel(WpLineItem lineItem)
        {
            var productId = lineItem.ProductId;
            var product = lineItem.Product ?? _productRepository.GetProduct(Session.Supplier, productId);

            if (lineItem.IsParent)
            {
                var itemViewModel = CreateItemViewModel(lineItem, product!);
                var packageItems = new ObservableCollection<DiscountApprovalItemViewModel>();
                var childrenLineItems = new List<WpLineItem>();

                if (lineItem.IsBundleParent)
                {
                    // An order whose parent still carries temporary bundle child ids matches
                    // children by temporary parent id; otherwise the server-assigned bundle parent
                    // line item id is used.
                    childrenLineItems = lineItem.TemporaryBundleChildrenLineItemIds != null ? ChildItems.Where(c => c.TemporaryParentLineItemId == lineItem.TemporaryId).ToList() : ChildItems.Where(c => c.BundleParentLineItemId == lineItem.LineItemId).ToList();

                    for (int i = 0; i < childrenLineItems.Count(); i++)
                    {
                        var bundleProduct = new WpProduct();
                        if (product != null)
                        {
                            // The bundle product is taken by position, so the i-th child is
                            // assumed to line up with the i-th bundled product.
                            bundleProduct = product.BundleProductDetails.BundleProducts.ElementAt(i).Product;
                        }
                        else
                        {
                            bundleProduct = _productRepository.GetProduct(Session.Supplier, childrenLineItems[i].ProductId)!;
                        }

                        var childItemViewModel = CreateItemViewModel(childrenLineItems[i], bundleProduct);
                        childItemViewModel.ProductDisplayName = string.Format("- {0}", childItemViewModel.ProductDisplayName);
                        packageItems.Add(childItemViewModel);
                    }
                }
                else
                {
                    // Uses the same temporary-id versus line-item-id choice as for bundles, but
                    // with the composite parent link.
                    childrenLineItems = lineItem.TemporaryCompositeChildrenLineItemIds != null ? ChildItems.Where(c => c.TemporaryParentLineItemId == lineItem.TemporaryId).ToList() : ChildItems.Where(c => c.CompositeParentLineItemId == lineItem.LineItemId).ToList();

                    for (int i = 0; i < childrenLineItems.Count(); i++)
                    {
                        var compositeProduct = new WpProduct();
                        if (product != null)
                        {
                            // Takes the first component product that contains the child's product
                            // or variation id. If no component matches, the result is null and the
                            // child is built without a product.
                            foreach (var component in product.CompositeProductDetails.CompositeComponents)
                            {
                                compositeProduct = component.Products.Where(product => product.ContainsProductOrVariationId(childrenLineItems[i].ProductId.GetValueOrDefault())).FirstOrDefault();
                                if (compositeProduct != null)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            compositeProduct = _productRepository.GetProduct(Session.Supplier, childrenLineItems[i].ProductId)!;
                        }

                        var childItemViewModel = CreateItemViewModel(childrenLineItems[i], compositeProduct);
                        // The "- " prefix marks the child as indented under its package.
                        childItemViewModel.ProductDisplayName = string.Format("- {0}", childItemViewModel.ProductDisplayName);
                        packageItems.Add(childItemViewModel);
                    }
                }

                itemViewModel.PackageItems = packageItems;

                // Note: Package item price will auto calculate the total of the each children items
                // unless the package has priced individually.
                // If the package is priced individually, we need 
                // to make parent's regular price equals to total of children's regular price, 
                // and parent's unit price equals to total of children's unit price.
                if ((lineItem.Total, lineItem.Subtotal) == (0, 0) || product?.IsPricedIndividually == true)
                {
                    // A quantity of 0 is treated as 1 to avoid dividing by zero.
                    var parentQuantity = itemViewModel.Quantity;
                    if (parentQuantity == 0)
                    {
                        parentQuantity = 1;
                    }

                    // Parent prices become per-unit sums of the children. For example, with parent
                    // quantity 2, child subtotals 30 and 10 give a regular price of 20, and child
                    // totals 24 and 8 give a unit price of 16.
                    itemViewModel.ProductRegularPrice = childrenLineItems.Sum(c => c.Subtotal / parentQuantity);
                    itemViewModel.ProductUnitPrice = childrenLineItems.Sum(c => c.Total / parentQuantity);
                }

                return itemViewModel;
            }
            else if (lineItem.IsChild)
            {
                // Child line items are shown only inside their parent's PackageItems.
                return null;
            }

            return CreateItemViewModel(lineItem, product);
        }

        /// <summary>
        /// Builds one item view model. The attribute name and option shown are filled only when the
        /// line item meta names an attribute option; the branches below then decide where they come
        /// from.
        /// </summary>
        DiscountApprovalItemViewModel CreateItemViewModel(WpLineItem lineItem, WpProduct? product)
        {
            var attributeOptionName = lineItem.GetFirstAttributeOptionNameFromMeta();

            var displayAttributeName = string.Empty;
            var displayAttributeOption = string.Empty;

            WpVariation? allowedVariation = null;

            if (attributeOptionName != null)
            {
                var firstMatchedLineItemMeta = lineItem.GetLineItemMetaBasedOnKey(attributeOptionName);
                displayAttributeName = firstMatchedLineItemMeta?.Label;
                displayAttributeOption = firstMatchedLineItemMeta?.Value;

                // A child with a known product shows the product's first visible attribute, using
                // the true flag, with its first option. It also takes the product's
                // AllowedVariation, which supplies the barcode.
                if (lineItem.IsChild && product != null)
                {
                    var displayAttribute = _productIntegrity.GetFirstVisibleProductAttribute(product, true);
                    if (displayAttribute != null)
                    {

                        allowedVariation = product.AllowedVariation;

                        displayAttributeOption = displayAttribute.Options.FirstOrDefault();
                        displayAttributeName = displayAttribute?.Name;
                    }
                }
                else if (product != null && firstMatchedLineItemMeta == null)
                {
                    var displayAttribute = _productIntegrity.GetFirstVisibleProductAttribute(product);
                    if (displayAttribute != null)
                    {
                        allowedVariation = product.Variations.FirstOrDefault(variation => variation.Id == lineItem.ProductId);

                        displayAttributeName = allowedVariation?.Attributes?.FirstOrDefault(attribute => attribute.Id == displayAttribute.Id)?.Name;
                        displayAttributeOption = allowedVariation?.Attributes?.FirstOrDefault(attribute => attribute.Id == displayAttribute.Id)?.Option;
                    }
                }
                else if (lineItem.IsGenericProduct())
                {
                    displayAttributeName = lineItem.GetGenericProductUom();
                    displayAttributeOption = lineItem.GetGenericProductUom();
                }
            }

            // Every status other than PendingApproval maps to Respond, so such an item blocks
            // CanConfirm until its Status is changed.
            var status = lineItem.GetLineItemStatus() == LineItemStatus.PendingApproval ? LineItemStatus.PendingApproval : LineItemStatus.Respond;

            // IsApprovedSelected and IsRejectedSelected start as null, meaning no choice has been
            // made yet. The barcode comes only from allowedVariation, which is null outside the
            // first two attribute branches. TaxInclusiveTotal adds the tax to the line total, so a
            // total of 100 with tax 7 gives 107. SiteMeta is assumed to be non-null.
            return new DiscountApprovalItemViewModel(_productIntegrity, CanViewPrice)
            {
                LineItemId = lineItem.LineItemId.GetValueOrDefault(),
                ProductUnitPrice = lineItem.UnitPrice,
                ProductRegularPrice = lineItem.GetUnitPriceBeforeDiscount(),
                Product = product,
                ProductAttributeOptionName = displayAttributeName,
                ProductSelectedAttributeOption = displayAttributeOption,
                CurrencySymbol = CurrencySymbol,
                ImageUrl = product?.GetSmallThumbnailImageUrl(),
                ProductDisplayName = lineItem.GetDisplayName() ?? product?.ProductDisplayName,
                ProductSku = lineItem.GetDisplaySku() ?? product?.Sku,
                Quantity = lineItem.Quantity,
                IsPackageParent = lineItem.IsParent,
                Remark = lineItem.GetLineItemRemark(),
                BatchNumber = lineItem.GetBatchNumber(),
                ProductTaxInclusiveRegularPrice = lineItem.GetTaxInclusiveUnitPriceBeforeDiscount(),
                ProductTaxInclusiveUnitPrice = lineItem.GetTaxInclusiveUnitPriceAfterDiscount(),
                ShouldDisplayPriceInclusiveOfTax = Settings.SiteMeta!.Store.Meta.ShouldDisplayPricesInclusiveOfTax,
                TaxInclusiveTotal = lineItem.Total + lineItem.TotalTax,
                Status = status,
                IsApprovedSelected = null,
                IsRejectedSelected = null,
                LineItemStatusLabel = status.Humanize(),
                Barcode = BarcodeUtil.Normalize(allowedVariation?.Barcode)
            };
        }

        void SelectItem(DiscountApprovalItemViewModel item)
        {
            RunInBackground(async () =>
            {
                // The navigation is run through EnsureSingleNavigationAsync on the background
                // thread.
                await EnsureSingleNavigationAsync(async () =>
                {
                    await Navigation.Navigate<CommittedLineItemViewModel, CommittedLineItemParameter>(GetCommittedLineItemParameter(item));
                });
            });
        }

        /// <summary>
        /// Copies the item's display and price fields into the parameter; PackageItems are not
        /// passed.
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
                ShipmentDetails = item.ShipmentDetails
            };
        }

        void Confirm()
        {
            // The busy check and flag are set on the calling thread before the background work, so
            // a second call returns at once. The finally block clears the flag even when placing
            // the order throws.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            RunInBackground(async () =>
            {
                try
                {
                const bool IsSecondTimeOrder = false;
                const bool IsDone = false;
                
                var order = InitialParameter.Order;
                // All status edits below are applied to the line items of this clone.
                var committedOrder = order.Clone();

                foreach (var item in committedOrder.LineItems)
                {
                    // Skips line items whose stored status is already Respond, judged from the
                    // order data and not from the view model.
                    if (item.GetLineItemStatus() == LineItemStatus.Respond)
                    {
                        continue;
                    }

                    var selectedItem = Items.FirstOrDefault(i => i.LineItemId == item.LineItemId);
                    // Skips line items with no matching top-level view model. This covers package
                    // children and items with a null id, whose view model id was defaulted to 0
                    // and so never equals null.
                    if (selectedItem?.Status == null)
                    {
                        continue;
                    }

                    var newLineItemMeta = GetNewLineItemMeta(item, selectedItem.Status);
                    item.Meta = new List<WpLineItemMeta>(newLineItemMeta);
                }

                var paymentMethod = _paymentMethodFactory.GetPaymentMethodFromSlug(committedOrder.PaymentMethodSlug, committedOrder.User);
                
                // "pending" is forced when the integrity service requires it for the order's
                // payment method. Otherwise the workflow's default slug for the current user is
                // used.
                committedOrder.StatusSlug = _orderIntegrity.ShouldForcePendingStatus(paymentMethod) ? "pending" : _orderIntegrity.GetDefaultStatusSlugForOrderingFromWorkflow(Session.CurrentUser);

                // The two false flags are passed straight to PlaceOrderAsync.
                var result = await _transaction.PlaceOrderAsync(committedOrder, IsSecondTimeOrder, IsDone);

                await HandleTransactionResultAsync(committedOrder, result, AppResource.OrderUpdatedSuccessful);
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }

        /// <summary>
        /// Copies the existing meta, drops the entry returned for the "status" key and appends a
        /// fresh one, so the status ends up last. With null meta the list holds only the status.
        /// Kebaberize turns PendingApproval into "pending-approval".
        /// </summary>
        IList<WpLineItemMeta> GetNewLineItemMeta(WpLineItem lineItem, LineItemStatus status)
        {
            var oldLineItemMeta = lineItem.Meta;
            var newLineItemMeta = new List<WpLineItemMeta>();
            if (oldLineItemMeta != null)
            {
                newLineItemMeta.AddRange(oldLineItemMeta);
                var statusMeta = lineItem.GetLineItemMetaBasedOnKey("status");
                if (statusMeta != null)
                {
                    newLineItemMeta.Remove(statusMeta);
                }
            }

            newLineItemMeta.Add(new WpLineItemMeta("status", status.ToString().Kebaberize()));

            return newLineItemMeta;
        }

        async Task HandleTransactionResultAsync(WpOrder committedOrder, TransactionResult<WpOrder> result, string successfulMessage, string? successfulTitle = null)
        {
            // Success formats the message with the order id in its {0} placeholder. It shows an
            // alert when a title is given and a toast otherwise, then closes the view. Confirm
            // passes no title, so it gets the toast.
            if (result.IsSuccessful)
            {
                successfulMessage = string.Format(successfulMessage, committedOrder.Id);
                
                if (!string.IsNullOrWhiteSpace(successfulTitle))
                {
                    await Dialog.AlertAsync(successfulMessage, successfulTitle);
                }
                else
                {
                    Dialog.ShowToast(successfulMessage);
                }
                
                await Navigation.Close(this, CancellationToken.None);
            }
            else if (result.IsFailedDueToInternet)
            {
                await Dialog.AlertAsync(AppResource.OrderUpdatedFailedNoInternet, AppResource.NoInternet);
                await Navigation.Close(this, CancellationToken.None);
            }
            else if (result.IsFailed)
            {
                var exception = result.Exception;
                await Dialog.AlertAsync(exception.Message, AppResource.Oops);

                AnalyticsServiceUtil.TrackError(Analytics, InvalidOrderKey, exception.Message);
            }
        }

        async Task ReloadProductsInOrderAsync(WpOrder order)
        {
            // Missing product ids become 0, and duplicates are removed. For example, ids 5, null
            // and 5 give [5, 0].
            var products = order.LineItems.Select(lineItem => lineItem.ProductId.GetValueOrDefault()).Distinct().ToArray();
            // Always get latest as possible the product details.
            await _productRepository.FetchAndCacheProductsAsync(Session.Supplier, products);
        }
    }
}
