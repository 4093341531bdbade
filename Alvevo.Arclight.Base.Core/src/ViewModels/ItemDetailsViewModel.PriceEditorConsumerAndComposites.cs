/*
 * Supplies the price editor's inputs, picks tax-inclusive prices, and holds price-approval state
 * and free-text line fields for the item details view model. It also turns a composite component's
 * selected products into discounted and free catalog items. That path runs from
 * UpdateSelectedPropertyOfNestedCompositeItems into
 * CheckAndConvertToFreeSelectedItemsIfRequirementMet, then on to
 * UpdateCompositeItemWithFreeProducts. Items are built through ToItemViewModel and
 * GetFreeComponentProduct, which share the view model's session, settings and services. The
 * property setters raise change notifications only when the stored value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Utils;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Force.DeepCloner;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public partial class ItemDetailsViewModel :
        BasePriceViewModelWithResult<ItemDetailsParameter, CartLineItemUpdate>,
        ILineItemViewModel, IAddToCartContainer, IPriceEditorConsumer
    {
        /// <summary>
        /// Each call returns a new snapshot of the current customer, product, variation, quantity
        /// and both incoterms, so later edits to the view model are not reflected in it. A missing
        /// session or validation model leaves those fields null instead of throwing.
        /// </summary>
        public TradeAgreementDependentVariableModel GetTradeAgreementDependentVariableModel()
        {
            return new TradeAgreementDependentVariableModel
            {
                User = Session?.SelectedCustomer,
                Product = Product,
                Variation = SelectedVariation,
                Quantity = Quantity,
                SelectedDocumentIncoterm = TradeAgreementValidationModel?.SelectedIncoterm,
                SelectedLineItemIncoterm = TradeAgreementValidationModel?.SelectedIncotermFromLineItem
            };
        }

        private decimal GetProductTaxInclusiveRegularPrice()
        {
            var cartLineItem = InitialParameter?.CartLineItem;
            // A line item counts as composite when it is either the parent or a child of a
            // composite, even if Product itself is not composite.
            var isCompositeLineItem = cartLineItem != null && (cartLineItem.IsCompositeParent || cartLineItem.IsCompositeChild);

            // A value of -1 means no parent price has been set. For a composite with
            // ParentProductTaxInclusiveRegularPrice of 120, the method returns 120 unchanged. If
            // it is -1, the price is computed from ProductRegularPrice and TaxRate. Product must
            // be non-null here.
            if ((Product.IsComposite || isCompositeLineItem) && ParentProductTaxInclusiveRegularPrice != -1)
            {
                return ParentProductTaxInclusiveRegularPrice;
            }

            return TaxUtil.GetTaxInclusivePrice(ProductRegularPrice, TaxRate);
        }

        /// <summary>
        /// Follows the same composite and -1 rules as the regular-price getter, but with the parent
        /// unit price and ProductUnitPrice.
        /// </summary>
        private decimal GetProductTaxInclusiveUnitPrice()
        {
            var cartLineItem = InitialParameter?.CartLineItem;
            var isCompositeLineItem = cartLineItem != null && (cartLineItem.IsCompositeParent || cartLineItem.IsCompositeChild);

            if ((Product.IsComposite || isCompositeLineItem) && ParentProductTaxInclusiveUnitPrice != -1)
            {
                return ParentProductTaxInclusiveUnitPrice;
            }

            return TaxUtil.GetTaxInclusivePrice(ProductUnitPrice, TaxRate);
        }

        private PriceApprovalType _priceApprovalType;
        public PriceApprovalType PriceApprovalType
        {
            get => _priceApprovalType;
            set
            {
                if (_priceApprovalType == value)
                {
                    return;
                }

                _priceApprovalType = value;
                RaisePropertyChanged(nameof(PriceApprovalType));
            }
        }

        private PriceApprovalStatusModel _priceApprovalStatus;
        public PriceApprovalStatusModel PriceApprovalStatus
        {
            get => _priceApprovalStatus;
            set
            {
                // Object.Equals treats two nulls as equal and otherwise uses the model's own
                // Equals, so an equal but distinct instance raises no notification.
                if (Equals(_priceApprovalStatus, value))
                {
                    return;
                }

                _priceApprovalStatus = value;
                RaisePropertyChanged(nameof(PriceApprovalStatus));
            }
        }

        /// <summary>
        /// When there are no edited item details, this resets approval to false, the enum's default
        /// value and a null status, so no previous values are carried over.
        /// </summary>
        private void AnnotatePriceApprovalDetails()
        {
            IsPriceApprovalNeeded = InitialParameter?.EditedProductItemDetails?.IsPriceApprovalNeeded ?? false;
            PriceApprovalType = InitialParameter?.EditedProductItemDetails?.PriceApprovalType ?? default;
            PriceApprovalStatus = InitialParameter?.EditedProductItemDetails?.PriceApprovalStatus;
        }

        private string _batchNumber;
        public string BatchNumber
        {
            get => _batchNumber;
            set
            {
                // The comparison is ordinal, so a change in letter case counts as a change, and
                // null and an empty string are treated as different values.
                if (string.Equals(_batchNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                _batchNumber = value;
                RaisePropertyChanged(nameof(BatchNumber));
            }
        }

        private string _remark;
        public string Remark
        {
            get => _remark;
            set
            {
                if (string.Equals(_remark, value, StringComparison.Ordinal))
                {
                    return;
                }

                _remark = value;
                RaisePropertyChanged(nameof(Remark));
            }
        }

        private string _serialNumber;
        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                if (string.Equals(_serialNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                _serialNumber = value;
                RaisePropertyChanged(nameof(SerialNumber));
            }
        }

        /// <summary>
        /// Returns null when the component grants no free quantity, when the requirement list is
        /// null, or when any quantity requirement is ineligible. A non-null list with no quantity
        /// requirements counts as met. Example: with 3 free units and items A (2 units at 5) and B
        /// (4 units at 8), A becomes fully free and 1 free unit remains. B then splits into 3
        /// component-priced units plus 1 free unit, giving [B×3, A×2 free, B×1 free].
        /// </summary>
        public List<CatalogItemViewModel> CheckAndConvertToFreeSelectedItemsIfRequirementMet(WpCompositeComponent compositeComponent, IList<CompositeComponentRequirement> compositeComponentRequirements, IList<CatalogItemViewModel> items)
        {
            if ((compositeComponent.DifferentSkuFreeQuantity ?? 0) == 0) return null;

            bool isRequirementMet = compositeComponentRequirements?.Where(req => req.RequirementType == "QuantityRequirementType")
                .All(i => i.IsEligible) ?? false;

            if (!isRequirementMet) return null;

            var freeQuantity = compositeComponent.DifferentSkuFreeQuantity ?? 0;

            // Order items by price in ascending order
            var sortedItems = items?.Where(item => item.Quantity > 0).OrderBy(o => o.ProductUnitPrice).ToList();

            var processedItems = new List<CatalogItemViewModel>();
            var convertedToFreeItems = new List<CatalogItemViewModel>();

            // If items is null, sortedItems is null and the comparison is false, so the loop is
            // skipped and an empty list is returned.
            for (int i = 0; i < sortedItems?.Count; i++)
            {
                // The paid copy carries the component's discount settings and the item's full
                // quantity before any free units are taken off.
                CatalogItemViewModel processedItem = ToItemViewModel(sortedItems[i].Product, compositeComponent.DiscountPercentage, compositeComponent.FixedPrice, compositeComponent.DiscountAmount, compositeComponent.DiscountOnRegularPrice, sortedItems[i].Quantity);
                processedItem.Quantity = sortedItems[i].Quantity;

                // Once freeQuantity reaches 0, every later item enters this branch, subtracts
                // nothing and keeps its full component-priced quantity.
                if (processedItem.Quantity > freeQuantity)
                {
                    processedItem.Quantity -= freeQuantity;
                    convertedToFreeItems.Add(processedItem);

                    if (freeQuantity > 0)
                    {
                        //Deep clone product item and set them as free. Otherwise "GetFreeComponentProduct()" will modify the contents of "sortedItems".
                        var clonedProduct = sortedItems[i].Product.DeepClone();
                        processedItems.Add(GetFreeComponentProduct(clonedProduct, freeQuantity));
                        freeQuantity = 0;
                    }
                }
                else
                {
                    // The whole quantity of this item fits within the remaining allowance, so all
                    // of it becomes free and the allowance shrinks by that amount. This can bring
                    // it to exactly 0.
                    decimal shiftedQuantity = sortedItems[i].Quantity;

                    var distinctItem = GetFreeComponentProduct(processedItem.Product, shiftedQuantity);

                    processedItems.Add(distinctItem);
                    freeQuantity -= shiftedQuantity;
                }
            }

            // Combine both lists where the processed items(item price) will be placed at the end.
            convertedToFreeItems.AddRange(processedItems);
            // Paid items come first and free items are appended after them, in price order.
            return convertedToFreeItems;
        }

        private CatalogItemViewModel ToItemViewModel(WpProduct product, decimal? discountPercentage, decimal? fixedPrice, decimal? discountAmount, bool? discountOnRegularPrice, decimal quantity)
        {
            // The first constructor argument is always null here, and the pricing comes only from
            // the component's discount values passed in.
            return new CatalogItemViewModel(null, discountPercentage, fixedPrice, discountAmount, product, discountOnRegularPrice, Settings, CurrencySymbol, GetBranchId(), Session?.SelectedCustomer, quantity, _productIntegrity, _lineItemPriceExecutor, _cartIntegrity, _tax, _rewardService, _productManager, CanViewPrice, CartName, PointConfiguration);
        }

        private CatalogItemViewModel GetFreeComponentProduct(WpProduct product, decimal quantity)
        {
            // A 100 percent discount with no fixed price, discount amount or regular-price flag is
            // how an item is built as free here.
            decimal? discountPercentage = 100;
            decimal? fixedPrice = null;
            decimal? discountAmount = null;
            bool? discountOnRegularPrice = null;

            return new CatalogItemViewModel(null, discountPercentage, fixedPrice, discountAmount, product, discountOnRegularPrice, Settings, CurrencySymbol, GetBranchId(), Session?.SelectedCustomer, quantity, _productIntegrity, _lineItemPriceExecutor, _cartIntegrity, _tax, _rewardService, _productManager, CanViewPrice, CartName, PointConfiguration);
        }

        private BundleProductDetailsItemViewModel GetBundleProductDetailsItemViewModel(WpBundleProduct product)
        {
            return new BundleProductDetailsItemViewModel(product, _productIntegrity, Session, Settings);
        }

        private void SetAvailabilityProperties()
        {
            // These bindings depend on product and component availability, so they are refreshed
            // together before the item information is updated.
            RaisePropertyChanged(() => CanAddToCart);
            RaisePropertyChanged(() => AddToCartCommand);
            RaisePropertyChanged(() => UpdateItemCommand);
            RaisePropertyChanged(() => CompositeComponentItemsCount);
            RaisePropertyChanged(() => IsProductDiscounted);

            UpdateItemInformation();
        }

        private void UpdateSelectedPropertyOfNestedCompositeItems(CompositeComponentItemViewModel compositeComponentItemViewModel, WpCompositeComponent component, IList<CompositeComponentRequirement> requirement)
        {
            // freeItems can be null when no free quantity applies or a requirement is unmet, and
            // that null is passed straight on.
            var freeItems = CheckAndConvertToFreeSelectedItemsIfRequirementMet(component, requirement, compositeComponentItemViewModel.SelectedComponentProducts);

            UpdateCompositeItemWithFreeProducts(freeItems, compositeComponentItemViewModel);
        }

        async Task SelectSalesReturnDocument()
        {
            // Opens the sales-return document picker for the current product, scoped to this
            // cart's name.
            await Navigation.Navigate<SalesReturnDocumentBindingViewModel, SalesReturnDocumentBindingParameter>(
                new SalesReturnDocumentBindingParameter(Product, CartName));
        }
    }
}
