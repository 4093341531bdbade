/*
 * Builds display text for discounts and percentages, checks which products qualify for
 * take-count/take-order, splits composite components by allowed variation, finds batches in branch
 * inventory, and fills a selected-product view model's add-to-cart models. Discount text flows
 * from GetCompleteDiscountText through GetDiscountListText into GetDiscountText, which rounds the
 * value and picks a percent or total format. GetProductDiscountPercentage picks the composite
 * percentage over the default and hands it to AnnotateDiscount.
 * InitializeSelectedProductItemViewModel resets the selected product state and then calls
 * InitializeAddToCartItemModelsBasedOnCatalogItem, which works only on add-to-cart models that
 * already exist.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Force.DeepCloner;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.SharedLibrary;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using System.Globalization;
using Alvevo.SharedLibrary.Utils;

namespace Alvevo.Arclight.Base.Core.Services
{
    /// <summary>
    /// The product integrity service
    /// - good for Commands/ Queries on WpProduct and derived Objects
    /// - contains methods which returns computed properties of the above 
    /// </summary>
    public partial class ProductIntegrityService : IProductIntegrityService
    {
        /// <summary>
        /// Returns null when the variation or its Inventory is null. Otherwise it returns the batch
        /// numbers of inventory rows at the branch that have positive physical stock, keeping
        /// duplicates and input order. Example: rows (branch 3, qty 5, "A"), (branch 3, qty 0, "B")
        /// and (branch 4, qty 2, "C") with branchId 3 give ["A"].
        /// </summary>
        public IList<string> GetPossibleBatchNumbers(WpVariation variation, int branchId)
        {

            if (variation == null)
            {
                return null;
            }
            // Where and Select are deferred, so the inventory is only read when ToList runs on the
            // return line.
            var result = variation.Inventory?
                .Where(i => i.BranchId == branchId && i.PhysicalStockQuantity > 0)?
                .Select(i => i.BatchNumber);
            return result?.ToList();
        }

        /// <summary>
        /// Never returns null: a null product or one without tags gives an empty list, and the
        /// result is a fresh list the caller may change.
        /// </summary>
        private IList<int> GetTagIdsForThisProduct(WpProduct product)
        {
            var list = new List<int>();
            if (product?.Tags?.Any() == true)
            {
                list.AddRange(product.Tags.Select(t => t.Id));
            }
            return list.ToList();
        }

        /// <summary>
        /// Example: 12.3456 gives "12.35%". Because "#" placeholders print nothing for a zero
        /// value, 0 gives just "%".
        /// </summary>
        public string GetDiscountPercentText(decimal percent)
        {
            return string.Format(EffectiveDiscountPercentageFormat, percent);
        }
        /// <summary>
        /// Wraps DefaultNumberFormat into a composite format such as "{0:#.##}%", so changing
        /// DefaultNumberFormat changes every text from GetDiscountPercentText.
        /// </summary>
        string EffectiveDiscountPercentageFormat
        {
            get
            {
                var defaultNumberFormat = DefaultNumberFormat;
                return "{0:" + defaultNumberFormat + "}%";
            }
        }
        /// <summary>
        /// The "." in the pattern is the format's decimal placeholder, which is rendered with the
        /// current culture's decimal separator, so the discount text follows the device culture.
        /// </summary>
        string DefaultNumberFormat
        {
            get
            {
                return "#.##";
            }
        }

        /// <summary>
        /// An empty or null discount list returns an empty string here. The product and composite
        /// percentage fallback in GetDiscountListText is therefore never used through this method.
        /// </summary>
        public string GetCompleteDiscountText(string currency, decimal price, IList<WpDiscount> discounts, decimal productDiscountPercentage, decimal? compositeDiscountPercentage)
        {
            if (discounts.IsNullOrEmpty())
            {
                return string.Empty;
            }


            // PriceDisplayFormat is defined elsewhere in the class. The price is formatted with
            // the current culture, and the currency is placed directly in front with no space.
            var priceText = price.ToString(PriceDisplayFormat);
            var discountListText = GetDiscountListText(currency, discounts, productDiscountPercentage, compositeDiscountPercentage);
            return $"{currency}{priceText} {discountListText}";
        }

        /// <summary>
        /// With no discounts, it returns one percentage text: the composite percentage when it is
        /// non-null and non-zero, else the product percentage, even a zero one. Example: composite
        /// null or 0 with product 10 formats 10, and composite 15 formats 15. Otherwise each
        /// discount is formatted with the math operator shown, and the texts are joined with single
        /// spaces.
        /// </summary>
        public string GetDiscountListText(string currency, IList<WpDiscount> discounts, decimal productDiscountPercentage, decimal? compositeDiscountPercentage)
        {
            string result = string.Empty;
            if (discounts.IsNullOrEmpty())
            {

                if (compositeDiscountPercentage != null && compositeDiscountPercentage != 0)
                {
                    return GetDiscountText(compositeDiscountPercentage.Value, "percentage", currency);
                }

                return GetDiscountText(productDiscountPercentage, "percentage", currency);
            }
            var discountTexts = new List<string>();
            foreach (var discount in discounts)
            {
                var discountText = GetDiscountText(discount.Value, discount.Type, currency);
                discountTexts.Add(discountText);
            }
            result = string.Join(" ", discountTexts);

            return result;
        }

        /// <summary>
        /// Same rules as the WpDiscount overload, applied to Discount items. A change to one
        /// overload should be made to the other too.
        /// </summary>
        public string GetDiscountListText(string currency, IList<Discount> discounts, decimal productDiscountPercentage, decimal? compositeDiscountPercentage)
        {
            string result = string.Empty;
            if (discounts.IsNullOrEmpty())
            {
                if (compositeDiscountPercentage != null && compositeDiscountPercentage != 0)
                {
                    return GetDiscountText(compositeDiscountPercentage.Value, "percentage", currency);
                }
                return GetDiscountText(productDiscountPercentage, "percentage", currency);
            }
            var discountTexts = new List<string>();
            foreach (var discount in discounts)
            {
                var discountText = GetDiscountText(discount.Value, discount.Type, currency);
                discountTexts.Add(discountText);
            }
            result = string.Join(" ", discountTexts);

            return result;
        }
        
        /// <summary>
        /// Unlike GetDiscountListText, every text is built without the math operator and joined
        /// with "+" with no spaces. Example: percentage discounts 5 and 2 give the two
        /// operator-free percent texts joined as first+second. The fallback for an empty list is
        /// the same composite-then-product choice.
        /// </summary>
        public string GetDiscountListTextForVolumePricing(string currency, IList<Discount> discounts, decimal productDiscountPercentage, decimal? compositeDiscountPercentage = null)
        {
            string result = string.Empty;
            if (discounts.IsNullOrEmpty())
            {
                if (compositeDiscountPercentage != null && compositeDiscountPercentage != 0)
                {
                    return GetDiscountText(compositeDiscountPercentage.Value, "percentage", currency, false);
                }
                return GetDiscountText(productDiscountPercentage, "percentage", currency, false);
            }
            var discountTexts = new List<string>();
            foreach (var discount in discounts)
            {
                var discountText = GetDiscountText(discount.Value, discount.Type, currency, false);
                discountTexts.Add(discountText);
            }
            result = string.Join("+", discountTexts);

            return result;
        }

        public decimal GetProductDiscountPercentage(IList<Discount> discounts, decimal defaultDiscountPercentage, decimal? compositeDiscountPercentage)
        {
            // A null or zero composite percentage falls back to the default. Example: composite
            // null with default 8 gives 8, and composite 12 gives 12.
            var discountValue = (compositeDiscountPercentage != null && compositeDiscountPercentage != 0) ? compositeDiscountPercentage.GetValueOrDefault() : defaultDiscountPercentage;
            // With checking enabled, the value is only appended when the list holds no discounts
            // and the value is non-zero. Example: an empty list with value 8 gains a percentage
            // entry of 8, while a list already holding one entry is left unchanged.
            this.AnnotateDiscount(discounts, discountValue, "percentage", true);
            return discountValue;
        }
        /// <summary>
        /// Without checking, it always appends one entry of the given type and value. If discounts
        /// is null, the new list exists only inside this method, because the parameter is passed by
        /// value, so the caller does not see the added entry.
        /// </summary>
        public void AnnotateDiscount(IList<Discount> discounts, decimal discountValue, string discountType = "percentage", bool isCheckingEnable = false)
        {
            if (isCheckingEnable)
            {
                if (!discounts.IsNullOrEmpty() || discountValue == 0)
                {
                    return;
                }
            }
            discounts = discounts ?? new List<Discount>();
            discounts.Add(new Discount() { Type = discountType, Value = discountValue });
        }
        /// <summary>
        /// The value is rounded by MathUtil.RoundForDisplay and then printed with "0.##", which
        /// keeps at least one digit, so 0 gives "0" and 7.5 gives "7.5". The percent format gets
        /// that text. The total format gets the currency and the rounded decimal itself, so how a
        /// total looks depends on DiscountTotalFormat.
        /// </summary>
        string GetDiscountText(decimal discountValue, string discountType, string currency, bool isMathOperatorVisible = true)
        {
            var discountPercentFormat = "0.##";
            var percentFormatInput = isMathOperatorVisible ? DiscountPercentFormat : DiscountPercentFormatWithoutMathOperator;
            var totalFormatInput = isMathOperatorVisible ? DiscountTotalFormat : DiscountTotalFormatWithoutMathOperator;
            discountValue = MathUtil.RoundForDisplay(discountValue, true);
            var discountValueText = discountValue.ToString(discountPercentFormat);
            // string.Equals here is ordinal and case-sensitive, so "Percentage" or any other type
            // goes to the total branch. A null discountType throws.
            if (discountType.Equals("percentage"))
            {
                return string.Format(percentFormatInput, discountValueText);
            }
            else
            {
                return string.Format(totalFormatInput, currency, discountValue);
            }
        }


        /// <summary>
        /// Produces the same text as GetDiscountText with isMathOperatorVisible left true, because
        /// it uses DiscountPercentFormat and DiscountTotalFormat.
        /// </summary>
        string GetDiscountTextWithoutMathOperator(decimal discountValue, string discountType, string currency)
        {

            var discountPercentFormat = "0.##";
            discountValue = MathUtil.RoundForDisplay(discountValue, true);
            var discountValueText = discountValue.ToString(discountPercentFormat);
            if (discountType.Equals("percentage"))
            {
                return string.Format(DiscountPercentFormat, discountValueText);
            }
            else
            {
                return string.Format(DiscountTotalFormat, currency, discountValue);
            }
        }

        /// <summary>
        /// Anything that is not a WpProduct passes, bundles fail, and non-composite products pass.
        /// A composite passes only if it has details, at least one component, and equal minimum and
        /// maximum on the product and on every component. Each component must also hold zero
        /// products, or exactly one product with equal minimum and maximum. Any exception is logged
        /// and gives false.
        /// </summary>
        public static bool IsValidCompositeOrBundleProductForTakeCountTakeOrder(ICatalogItem source)
        {
            try
            {
                if (!(source is WpProduct product))
                {
                    return true;
                }
                var debugName = product.ProductDisplayName;

                if (product.IsBundle)
                {
                    return false;
                }
                if (!product.IsComposite)
                {
                    return true;
                }
                var compositeProductDetails = product.CompositeProductDetails;
                if (compositeProductDetails == null)
                {
                    return false;
                }
                // ToList copies the components, and a null component list becomes empty, which the
                // next check rejects.
                var compositeComponents = compositeProductDetails?.CompositeComponents?.ToList() ?? new List<WpCompositeComponent>();
                //validate technically
                if (compositeComponents.Count <= 0)
                {
                    return false;
                }
                if (!IsSameMinimumAndMaximum(product))
                {
                    return false;
                }
                foreach (var component in compositeComponents)
                {
                    if (!IsSameMinimumAndMaximum(component))
                    {
                        return false;
                    }
                    var products = component.Products?.ToList() ?? new List<WpProduct>();
                    // A component with no products is accepted. The one-product rule only applies
                    // when products are present.
                    if (products.Count > 0)
                    {
                        if (products.Count != 1)
                        {
                            return false;
                        }
                        if (!IsSameMinimumAndMaximum(products[0]))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                DebugUtils.PrintDebugInfo(e);
                return false;
            }
        }

        /// <summary>
        /// Missing quantities count as 0. Both null gives true, a null minimum with a maximum of 0
        /// gives true, and a minimum of 1 with a null maximum gives false.
        /// </summary>
        static bool IsSameMinimumAndMaximum(IQuantityRange updated)
        {
            var min = updated.MinimumQuantity.GetValueOrDefault();
            var max = updated.MaximumQuantity.GetValueOrDefault();
            return min == max;
        }

        /// <summary>
        /// Leaves non-composite products and composites without a component list unchanged.
        /// Otherwise it replaces the Products list of every component with its expanded list.
        /// </summary>
        void AnnotateCompositeProduct(WpProduct product)
        {
            if (!product.IsComposite)
            {
                return;
            }
            if (product.CompositeProductDetails?.CompositeComponents == null)
            {
                return;
            }
            foreach (var compositeProductDetailsCompositeComponent in product.CompositeProductDetails.CompositeComponents)
            {
                AnnotateCompositeProductComponent(compositeProductDetailsCompositeComponent);
            }
        }

        /// <summary>
        /// Each product with more than one allowed variation is replaced by one Clone() copy per
        /// variation id, each limited to that single id, keeping the input order. Example:
        /// AllowedVariationsId [11, 12] becomes two entries, one with [11] and one with [12]. Other
        /// products stay as the same instance. A null Products list throws in the foreach.
        /// </summary>
        private void AnnotateCompositeProductComponent(WpCompositeComponent component)
        {
            var annotatedProducts = new List<WpProduct>();
            foreach (var product in component.Products)
            {
                // A null AllowedVariationsId makes the comparison false, so such products are kept
                // as they are.
                if (product.AllowedVariationsId?.Count() > 1)
                {
                    foreach (var variationsId in product.AllowedVariationsId)
                    {
                        var annotatedProduct = product.Clone();
                        annotatedProduct.AllowedVariationsId = new List<int>() { variationsId };
                        annotatedProducts.Add(annotatedProduct);
                    }
                    continue;
                }
                annotatedProducts.Add(product);
            }
            component.Products = annotatedProducts;
        }

        // ReSharper disable once InconsistentNaming
        public static bool CanUserEditPackageUnitPrice(WpUser user, WpProduct product)
        {
            // Only packages that are not priced individually qualify, and then only for a user
            // holding both the edit_bundle_prices and edit_prices capabilities. A null product or
            // user throws.
            if (!product.IsPackage)
            {
                return false;
            }

            if (product.IsPricedIndividually)
            {
                return false;
            }

            return user.Can("edit_bundle_prices") && user.Can("edit_prices");
        }

        /// <summary>
        /// Returns true as soon as any variation has at least one inventory entry for the branch. A
        /// null or empty variation list returns false.
        /// </summary>
        internal static bool IsBranchExistInVariations(WpBranch branch, List<WpVariation> variations)
        {
            if (variations == null)
            {
                variations = new List<WpVariation>();
            }

            if (variations.Count <= 0)
            {
                return false;
            }

            foreach (var wpVariation in variations)
            {
                var list = wpVariation.GetInventoryListByBranch(branch);
                if (list.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Returns null when the branch id is missing or not positive, when no variation is found,
        /// or when no matching inventory row exists. The variation is looked up first under the
        /// "uom" key and then under the "variations" key. Example: batchId 42 matches only a
        /// BatchNumber of exactly "42", not "042", and gives a WpBatch whose Id is 42 and whose
        /// Code and Name are "42".
        /// </summary>
        public IRawMaterialMeta GetProductBatch(WpProduct product, string uom, IRawMaterialMeta branch, int batchId)
        {
            var branchId = branch?.Id ?? 0;
            if (branchId <= 0)
            {
                return null;
            }
            var variation = GetSelectedVariation(product, "uom", uom) ?? GetSelectedVariation(product, "variations", uom);

            if (variation == null)
            {
                return null;
            }
            var inventoryList = variation.Inventory?.ToList() ?? new List<WpProductInventory>();
            // Only rows at the requested branch are matched, so the same batch number at another
            // branch is ignored.
            inventoryList = inventoryList.Where(i => i.BranchId == branchId).ToList();
            if (inventoryList.Count <= 0)
            {
                return null;
            }
            var batchNumber = batchId.ToString();
            var wpProductInventory = inventoryList.FirstOrDefault(i => i.BatchNumber == batchNumber);

            if (wpProductInventory == null)
            {
                return null;
            }
            return new WpBatch() { Id = batchId, Code = batchNumber, Name = batchNumber };
        }

        /// <summary>
        /// Replaces the selected product and leaves exactly one selected catalog item. It then
        /// refills the UOM conversions from uomConversionItems. The add-to-cart models must already
        /// be in AddToCartItemModels, because the next call only updates the existing ones.
        /// </summary>
        public void InitializeSelectedProductItemViewModel(SelectedProductItemViewModel selectedProductItemViewModel, WpProduct product, IBoCatalogItemViewModel catalogItem, IList<UomConversionItem> uomConversionItems)
        {
            selectedProductItemViewModel.SelectedProduct = product;
            selectedProductItemViewModel.SelectedCatalogItems.Clear();
            selectedProductItemViewModel.SelectedCatalogItems.Add(catalogItem);
            selectedProductItemViewModel.ProductUomConversionItems.Clear();
            var uomConversionObservableCollection = uomConversionItems.ToObservableCollection();
            selectedProductItemViewModel.ProductUomConversionItems.Add(uomConversionObservableCollection);

            // The same observable collection is passed on, and every add-to-cart model receives
            // its own deep copy of it.
            this.InitializeAddToCartItemModelsBasedOnCatalogItem(selectedProductItemViewModel, catalogItem, uomConversionObservableCollection);
        }

        /// <summary>
        /// Copies fields from the catalog item into each existing add-to-cart model, choosing the
        /// fields by the catalog item's type and by substrings of each model's Type. For
        /// count/order items, the "Count", "Order" and "FOC" checks run in that order. When a Type
        /// matches more than one of them, the last match sets Quantity.
        /// </summary>
        public void InitializeAddToCartItemModelsBasedOnCatalogItem(SelectedProductItemViewModel selectedProductItemViewModel, IBoCatalogItemViewModel catalogItem, IList<UomConversionItem> uomConversionItems)
        {
            var addToCartItemModels = selectedProductItemViewModel.AddToCartItemModels;
            if (catalogItem is CatalogCountOrderItemViewModel catalogCountOrderItemViewModel)
            {
                selectedProductItemViewModel.SelectedOrderPromptHistoryViewModelToView.Clear();
                selectedProductItemViewModel.SelectedOrderPromptHistoryViewModelToView.AddRange(catalogCountOrderItemViewModel.OrderPromptHistoryCatalogItems);
                foreach (var addToCartItemModel in addToCartItemModels)
                {
                    addToCartItemModel.SelectedCatalogItem = catalogCountOrderItemViewModel;
                    addToCartItemModel.SelectedProductItemViewModel = selectedProductItemViewModel;
                    addToCartItemModel.UomConversionItems.Clear();
                    // DeepClone gives each model an independent copy, so a change to one model's
                    // UOM items does not reach the others or the view model.
                    var clonedUomConversionItems = uomConversionItems.DeepClone();
                    // Contains is ordinal and case-sensitive, and a null Type throws.
                    if (addToCartItemModel.Type.Contains("Count"))
                    {
                        addToCartItemModel.Quantity = catalogCountOrderItemViewModel.StockCountQuantity;
                        // A count model becomes read-only once the stock count quantity is
                        // populated. The early return below keeps this value.
                        addToCartItemModel.IsReadOnly = catalogCountOrderItemViewModel.IsStockCountQuantityPopulated;
                        addToCartItemModel.SelectedStockCountVisibleAttributeOption = catalogCountOrderItemViewModel.StockCountSelectedVisibleAttributeOption;
                        selectedProductItemViewModel.StockCountSelectedVisibleAttributeOption = catalogCountOrderItemViewModel.StockCountSelectedVisibleAttributeOption;

                        addToCartItemModel.HintMessage = catalogCountOrderItemViewModel.MinimumStockHoldingQuantityText;
                        addToCartItemModel.IsHintMessageVisible = catalogCountOrderItemViewModel.IsMinimumStockHoldingQuantityVisible;
                    }

                    if (addToCartItemModel.Type.Contains("Order"))
                    {
                        addToCartItemModel.Quantity = catalogCountOrderItemViewModel.Quantity;
                        addToCartItemModel.IsRequired = true;
                        addToCartItemModel.SelectedVisibleAttributeOption = catalogCountOrderItemViewModel.SelectedVisibleAttributeOption;
                        selectedProductItemViewModel.SelectedVisibleAttributeOption =
                            catalogCountOrderItemViewModel.SelectedVisibleAttributeOption;

                        addToCartItemModel.HintMessage = catalogCountOrderItemViewModel.AddedToCartQuantityText;
                        addToCartItemModel.IsHintMessageVisible = catalogCountOrderItemViewModel.IsAddedToCartQuantityVisible;
                    }

                    if (addToCartItemModel.Type.Contains("FOC"))
                    {
                        addToCartItemModel.Quantity = catalogCountOrderItemViewModel.FocQuantity;
                        addToCartItemModel.SelectedFocVisibleAttributeOption = catalogCountOrderItemViewModel.SelectedVisibleAttributeOption;
                        selectedProductItemViewModel.FocSelectedVisibleAttributeOption =
                            catalogCountOrderItemViewModel.FocSelectedVisibleAttributeOption;
                    }

                    addToCartItemModel.UomConversionItems.Add(clonedUomConversionItems);
                }
                // Returning here skips the final loop, so count/order models keep their cloned UOM
                // items and the read-only state set above.
                return;
            }
            else if (catalogItem is CatalogVariableProductItemViewModel catalogVariableProductItemViewModel)
            {
                selectedProductItemViewModel.SelectedOrderPromptHistoryViewModelToView.Clear();
                foreach (var addToCartItemModel in addToCartItemModels)
                {
                    addToCartItemModel.UomConversionItems.Clear();
                    var clonedUomConversionItems = uomConversionItems.DeepClone();
                    addToCartItemModel.SelectedCatalogItem = catalogVariableProductItemViewModel;
                    addToCartItemModel.SelectedProductItemViewModel = selectedProductItemViewModel;
                    if (addToCartItemModel.Type.Contains("Order"))
                    {
                        addToCartItemModel.Quantity = catalogVariableProductItemViewModel.Quantity;
                        addToCartItemModel.IsRequired = true;
                        addToCartItemModel.SelectedVisibleAttributeOption = catalogVariableProductItemViewModel.SelectedVisibleAttributeOption;
                        selectedProductItemViewModel.SelectedVisibleAttributeOption =
                            catalogVariableProductItemViewModel.SelectedVisibleAttributeOption;

                        addToCartItemModel.HintMessage = catalogVariableProductItemViewModel.AddedToCartQuantityText;
                        addToCartItemModel.IsHintMessageVisible = catalogVariableProductItemViewModel.IsAddedToCartQuantityVisible;
                    }

                    if (addToCartItemModel.Type.Contains("FOC"))
                    {
                        addToCartItemModel.Quantity = catalogVariableProductItemViewModel.FocQuantity;
                        addToCartItemModel.SelectedFocVisibleAttributeOption = catalogVariableProductItemViewModel.SelectedVisibleAttributeOption;
                        selectedProductItemViewModel.FocSelectedVisibleAttributeOption =
                            catalogVariableProductItemViewModel.FocSelectedVisibleAttributeOption;
                    }

                    addToCartItemModel.UomConversionItems.Add(clonedUomConversionItems);
                }
            }
            else if (catalogItem is CatalogBundleProductItemViewModel catalogBundleProductItemViewModel)
            {
                selectedProductItemViewModel.SelectedOrderPromptHistoryViewModelToView.Clear();
                foreach (var addToCartItemModel in addToCartItemModels)
                {
                    addToCartItemModel.UomConversionItems.Clear();
                    var clonedUomConversionItems = uomConversionItems.DeepClone();
                    addToCartItemModel.SelectedCatalogItem = catalogBundleProductItemViewModel;
                    addToCartItemModel.SelectedProductItemViewModel = selectedProductItemViewModel;

                    if (addToCartItemModel.Type.Contains("Order"))
                    {
                        addToCartItemModel.Quantity = catalogBundleProductItemViewModel.Quantity;
                        addToCartItemModel.IsRequired = true;
                        addToCartItemModel.SelectedVisibleAttributeOption = catalogBundleProductItemViewModel.SelectedVisibleAttributeOption;
                        selectedProductItemViewModel.SelectedVisibleAttributeOption =
                            catalogBundleProductItemViewModel.SelectedVisibleAttributeOption;

                        addToCartItemModel.HintMessage = catalogBundleProductItemViewModel.AddedToCartQuantityText;
                        addToCartItemModel.IsHintMessageVisible = catalogBundleProductItemViewModel.IsAddedToCartQuantityVisible;
                    }

                    addToCartItemModel.UomConversionItems.Add(clonedUomConversionItems);
                }
            }
            // Runs for variable, bundle and any other catalog items. It replaces the UOM clones
            // added in those branches with fresh ones and makes every model editable.
            foreach (var addToCartItemModel in addToCartItemModels)
            {
                addToCartItemModel.UomConversionItems.Clear();
                var clonedUomConversionItems = uomConversionItems.DeepClone();
                addToCartItemModel.UomConversionItems.Add(clonedUomConversionItems);
                addToCartItemModel.IsReadOnly = false;
            }
        }
    }
}
