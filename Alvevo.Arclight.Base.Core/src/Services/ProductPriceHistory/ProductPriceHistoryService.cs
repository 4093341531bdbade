/*
 * Keeps a list of price-history entries on each product and uses it to work out the price that
 * coupon discounts build on. Base entries (variable, composite, composite component and edited)
 * are written through one replace-or-append helper, so each kind has at most one entry per
 * product. GetMostPriorProductPrice chooses one base entry by priority, and the coupon
 * recalculation walks the coupon entries in list order, starting from that base price and applying
 * each coupon's percentage to the previous result. On line items the coupon entries can also be
 * copied into the line item's Discounts list as CouponDiscount objects. All state lives on the
 * product's ProductPriceHistory and the line item's Discounts, which are changed in place. If no
 * base entry exists, coupons build on zero, so base entries need to be added before coupons are
 * recalculated.
 */
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.ProductPriceHistory;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using DynamicData;
using Force.DeepCloner;

namespace Alvevo.Arclight.Base.Core.Services.ProductPriceHistory
{
    /// <summary>
    /// Holds no price data itself. Every method reads or changes the product and line-item objects
    /// passed in, so callers see the changes directly on those objects.
    /// </summary>
    public class ProductPriceHistoryService : IProductPriceHistoryService
    {
        /// <summary>
        /// Used only by GetProductPriceAfterDiscount to price an edited entry through its stored
        /// discounts.
        /// </summary>
        private readonly ILineItemDiscountService _lineItemDiscountService;
        private readonly ISettingsService _settingsService;

        public ProductPriceHistoryService(ILineItemDiscountService lineItemDiscountService, ISettingsService settingsService)
        {
            _lineItemDiscountService = lineItemDiscountService;
            _settingsService = settingsService;
        }

        /// <summary>
        /// Any type not handled below, such as Coupon or CompositeComponent, falls through to the
        /// default branch and writes a variable entry. Coupons and component entries have their own
        /// methods.
        /// </summary>
        public void AddProductPriceHistory(ProductPriceHistoryType productPriceHistoryType, ILineItemViewModel lineItemViewModel)
        {
            switch (productPriceHistoryType)
            {
                case ProductPriceHistoryType.Variable:
                    AddVariableProductPriceHistory(lineItemViewModel);
                    break;

                case ProductPriceHistoryType.Composite:
                    AddCompositeProductPriceHistory(lineItemViewModel);
                    break;

                case ProductPriceHistoryType.Edit:
                    AddEditedProductPriceHistory(lineItemViewModel);
                    break;

                default:
                    AddVariableProductPriceHistory(lineItemViewModel);
                    break;
            }
        }

        public void AddProductPriceHistory(IList<CompositeComponentItemViewModel> compositeComponentItems)
        {
            AddCompositeComponentProductPriceHistory(compositeComponentItems);
        }

        public void AddProductPriceHistory(ILineItemViewModel lineItemViewModel, CouponItemViewModel couponItemViewModel)
        {
            AddProductCouponPriceHistory(lineItemViewModel, couponItemViewModel);
        }

        /// <summary>
        /// Only the line item's product is read, so this gives the same result as the WpProduct
        /// overload for that product.
        /// </summary>
        public decimal GetMostPriorProductPrice(ILineItemViewModel lineItemViewModel, bool isRegularPrice = false, bool shouldDisplayPriceInclusiveOfTax = false)
        {
            var product = lineItemViewModel.Product;
            return GetMostPriorProductPrice(product, isRegularPrice, shouldDisplayPriceInclusiveOfTax);
        }

        /// <summary>
        /// The priority is edited first, then variable, then composite, whatever their order in the
        /// list. Within each kind the first matching entry is used. For example, history
        /// [Variable(regular 20, unit 15), Edit] returns the edited price even though the edit
        /// comes later. When no base entry exists the result is zero, and any coupon chain then
        /// builds on zero.
        /// </summary>
        public decimal GetMostPriorProductPrice(WpProduct product, bool isRegularPrice = false, bool shouldDisplayPriceInclusiveOfTax = false)
        {
            var productPriceHistory = product.ProductPriceHistory;

            var editedDiscountPriceHistory = productPriceHistory.FirstOrDefault(i => i is EditedDiscountPriceHistoryModel);
            if (editedDiscountPriceHistory != null && editedDiscountPriceHistory is EditedDiscountPriceHistoryModel editDiscountPriceHistory)
            {
                // An edited entry ignores the tax flag. Its chosen price is passed through the
                // discount service together with the discounts that were stored when the edit was
                // recorded.
                var price = isRegularPrice ? editDiscountPriceHistory.ProductRegularPrice : editDiscountPriceHistory.ProductUnitPrice;
                return GetProductPriceAfterDiscount(price, editDiscountPriceHistory.Discounts, product);
            }

            var variableDiscountPriceHistory = productPriceHistory.FirstOrDefault(i => i is VariableDiscountPriceHistoryModel);
            if (variableDiscountPriceHistory != null && variableDiscountPriceHistory is VariableDiscountPriceHistoryModel varDiscountPriceHistory)
            {
                return GetVariablePriceHistoryProductPrice(varDiscountPriceHistory, isRegularPrice, shouldDisplayPriceInclusiveOfTax);
            }

            var compositeDiscountPriceHistory = productPriceHistory.FirstOrDefault(i => i is CompositeDiscountPriceHistoryModel);
            if (compositeDiscountPriceHistory != null && compositeDiscountPriceHistory is CompositeDiscountPriceHistoryModel compDiscountPriceHistory)
            {
                // Composite entries ignore the tax flag and return the stored price as it is.
                return isRegularPrice ? compDiscountPriceHistory.ProductRegularPrice : compDiscountPriceHistory.ProductUnitPrice;
            }

            return decimal.Zero;
        }

        /// <summary>
        /// Tax-inclusive prices are returned only when the caller asks for them and both
        /// tax-inclusive values are present. If either one is null, the pre-tax price is returned
        /// even when tax-inclusive was requested. Example: regular 20, unit 15, tax-inclusive
        /// regular 24, tax-inclusive unit null, flag true gives 15. With tax-inclusive unit 18
        /// instead of null, the same call gives 18.
        /// </summary>
        private decimal GetVariablePriceHistoryProductPrice(VariableDiscountPriceHistoryModel variablePriceHistory, bool isRegularPrice = false, bool shouldDisplayPriceInclusiveOfTax = false)
        {
            var unVariationRegularPrice = variablePriceHistory.ProductRegularPrice;
            var unVariationPrice = variablePriceHistory.ProductUnitPrice;

            var taxInclusiveRegularPrice = variablePriceHistory.ProductTaxInclusiveRegularPrice;
            var taxInclusivePrice = variablePriceHistory.ProductTaxInclusiveUnitPrice;

            if (taxInclusiveRegularPrice == null || taxInclusivePrice == null)
            {
                return isRegularPrice ? unVariationRegularPrice : unVariationPrice;
            }

            if (shouldDisplayPriceInclusiveOfTax)
            {
                var regularPrice = taxInclusiveRegularPrice ?? decimal.Zero;
                var price = taxInclusivePrice ?? decimal.Zero;

                return isRegularPrice ? regularPrice : price;
            }

            return isRegularPrice ? unVariationRegularPrice : unVariationPrice;
        }

        /// <summary>
        /// Seeds a base entry only when the product has neither a composite entry typed Composite
        /// nor any variable entry. Composite entries typed CompositeComponent do not count, so a
        /// product that holds only component entries still gets one. The variable check comes
        /// first, so a product flagged both variable and composite gets a variable entry. A product
        /// that is neither gets nothing.
        /// </summary>
        public void InitializeRequiredProductPriceHistory(ILineItemViewModel lineItemViewModel)
        {
            var productPriceHistory = lineItemViewModel.Product.ProductPriceHistory;
            var compositePriceHistoryAvailable = productPriceHistory.Any(i => i is CompositeDiscountPriceHistoryModel comp && comp.ProductPriceHistoryType.Equals(ProductPriceHistoryType.Composite));
            var variablePriceHistoryAvailable = productPriceHistory.Any(i => i is VariableDiscountPriceHistoryModel);

            if (compositePriceHistoryAvailable == false && variablePriceHistoryAvailable == false)
            {
                if (lineItemViewModel.Product.IsVariable)
                {
                    AddProductPriceHistory(ProductPriceHistoryType.Variable, lineItemViewModel);
                }
                else if (lineItemViewModel.Product.IsComposite)
                {
                    AddProductPriceHistory(ProductPriceHistoryType.Composite, lineItemViewModel);
                }
            }
        }

        /// <summary>
        /// Replace-or-append, keyed by both the entry's runtime type T and its history type. This
        /// lets one composite model class hold a Composite entry and a CompositeComponent entry
        /// side by side. The index is found on a copy with the same order, so it is valid for the
        /// original list. Replacing in place keeps the entry's position in the list.
        /// </summary>
        private void UpsertProductPriceHistory<T>(IList<BaseProductPriceHistoryModel> existingProductPriceHistory, BaseProductPriceHistoryModel newProductPriceHistoryModel, ProductPriceHistoryType productPriceHistoryType)
        {
            var index = existingProductPriceHistory.ToList().FindIndex(i => i is T && i.ProductPriceHistoryType.Equals(productPriceHistoryType));

            if (index >= 0)
            {
                existingProductPriceHistory[index] = newProductPriceHistoryModel;
                return;
            }

            existingProductPriceHistory.Add(newProductPriceHistoryModel);
        }

        /// <summary>
        /// Takes the line item's current prices. The tax-inclusive fields are filled only for cart
        /// items. For other line items they are not set here, so price lookups then use the pre-tax
        /// branch. Coupons are not recalculated here, unlike after an edit, so existing coupon
        /// prices stay as they were until a recalculation runs.
        /// </summary>
        public void AddVariableProductPriceHistory(ILineItemViewModel lineItemViewModel)
        {
            var variableDiscountPriceHistoryModel = new VariableDiscountPriceHistoryModel
            {
                ProductPriceHistoryType = ProductPriceHistoryType.Variable,
                ProductRegularPrice = lineItemViewModel.ProductRegularPrice,
                ProductUnitPrice = lineItemViewModel.ProductUnitPrice
            };

            if (lineItemViewModel is CartItemViewModel cartItemViewModel)
            {
                variableDiscountPriceHistoryModel.ProductTaxInclusiveRegularPrice = cartItemViewModel.ProductTaxInclusiveRegularPrice;
                variableDiscountPriceHistoryModel.ProductTaxInclusiveUnitPrice = cartItemViewModel.ProductTaxInclusiveUnitPrice;
                variableDiscountPriceHistoryModel.TaxClass = cartItemViewModel.TaxClass;
                variableDiscountPriceHistoryModel.ShouldDisplayPriceInclusiveOfTax = cartItemViewModel.ShouldDisplayPriceInclusiveOfTax;
            }

            UpsertProductPriceHistory<VariableDiscountPriceHistoryModel>(lineItemViewModel.Product.ProductPriceHistory, variableDiscountPriceHistoryModel, ProductPriceHistoryType.Variable);
        }

        /// <summary>
        /// Returns the first variable entry in list order. It returns null when the history is null
        /// or holds no variable entry.
        /// </summary>
        public VariableDiscountPriceHistoryModel GetVariableProductPriceHistory(ILineItemViewModel lineItemViewModel)
        {
            var productPriceHistory = lineItemViewModel.Product.ProductPriceHistory;

            if (productPriceHistory == null)
            {
                return null;
            }

            var variablePriceHistory = productPriceHistory.Where(i => i is VariableDiscountPriceHistoryModel);

            if (variablePriceHistory == null)
            {
                return null;
            }

            var priceHistoryModel = variablePriceHistory.OfType<VariableDiscountPriceHistoryModel>();

            if (priceHistoryModel == null)
            {
                return null;
            }

            return priceHistoryModel.FirstOrDefault();
        }

        /// <summary>
        /// Uses the Composite type, so it replaces only a previous Composite entry and leaves
        /// component entries untouched.
        /// </summary>
        public void AddCompositeProductPriceHistory(ILineItemViewModel lineItemViewModel)
        {
            var compositeDiscountPriceHistoryModel = new CompositeDiscountPriceHistoryModel
            {
                ProductPriceHistoryType = ProductPriceHistoryType.Composite,
                ProductRegularPrice = lineItemViewModel.ProductRegularPrice,
                ProductUnitPrice = lineItemViewModel.ProductUnitPrice
            };

            UpsertProductPriceHistory<CompositeDiscountPriceHistoryModel>(lineItemViewModel.Product.ProductPriceHistory, compositeDiscountPriceHistoryModel, ProductPriceHistoryType.Composite);
        }

        /// <summary>
        /// Only components that have at least one selected product and meet all their requirements
        /// contribute. Each selected product gets a CompositeComponent entry on its own history,
        /// priced from the catalog item. If the same product object is selected twice, the second
        /// write replaces the first.
        /// </summary>
        public void AddCompositeComponentProductPriceHistory(IList<CompositeComponentItemViewModel> compositeComponentItems)
        {
            var compositeComponentListItem = compositeComponentItems
                .Where(x => x.SelectedComponentProducts != null && x.SelectedComponentProducts.Any() && x.IsComponentMeetAllRequirements)
                .SelectMany(x => x.SelectedComponentProducts).ToList() ?? new List<CatalogItemViewModel>();

            foreach (CatalogItemViewModel item in compositeComponentListItem)
            {
                var product = item.Product;

                var compositeDiscountPriceHistoryModel = new CompositeDiscountPriceHistoryModel
                {
                    ProductPriceHistoryType = ProductPriceHistoryType.CompositeComponent,
                    ProductRegularPrice = item.ProductRegularPrice,
                    ProductUnitPrice = item.ProductUnitPrice
                };

                UpsertProductPriceHistory<CompositeDiscountPriceHistoryModel>(product.ProductPriceHistory, compositeDiscountPriceHistoryModel, ProductPriceHistoryType.CompositeComponent);
            }
        }

        /// <summary>
        /// Both price fields take the line item's regular price, so the edited price is the regular
        /// price run through the stored discounts, whichever variant is asked for. The coupon chain
        /// is rebuilt afterwards, because the edit now takes priority as the base price.
        /// </summary>
        public void AddEditedProductPriceHistory(ILineItemViewModel lineItemViewModel)
        {
            var editedDiscountPriceHistoryModel = new EditedDiscountPriceHistoryModel
            {
                ProductPriceHistoryType = ProductPriceHistoryType.Edit,
                Discounts = lineItemViewModel.Discounts,
                ProductRegularPrice = lineItemViewModel.ProductRegularPrice,
                ProductUnitPrice = lineItemViewModel.ProductRegularPrice
            };

            UpsertProductPriceHistory<EditedDiscountPriceHistoryModel>(lineItemViewModel.Product.ProductPriceHistory, editedDiscountPriceHistoryModel, ProductPriceHistoryType.Edit);
            RecalculateCouponPriceHistory(lineItemViewModel);
        }

        /// <summary>
        /// Removes only the first edited entry. Coupons are rebuilt only when an entry was actually
        /// removed. Their base price then falls back to the variable or composite entry.
        /// </summary>
        public void RemoveEditedProductPriceHistory(ILineItemViewModel lineItemViewModel)
        {
            var index = lineItemViewModel.Product.ProductPriceHistory.ToList().FindIndex(i => i is EditedDiscountPriceHistoryModel);

            if (index >= 0)
            {
                lineItemViewModel.Product.ProductPriceHistory.RemoveAt(index);
                RecalculateCouponPriceHistory(lineItemViewModel);
            }
        }

        private decimal GetProductPriceAfterDiscount(decimal productPrice, IList<Discount> discounts, WpProduct product)
        {
            return _lineItemDiscountService.GetProductUnitPriceAfterDiscount(productPrice, discounts, product);
        }

        /// <summary>
        /// When the coupon's code is already in the history, nothing is added and the composite
        /// components are not visited. In that case the chain is rebuilt only if GetCouponDiscount
        /// finds no matching discount, which is always so for line items that are not cart items. A
        /// new coupon gets the current coupon count as its sequence: with coupons at sequences 0
        /// and 1, it gets 2. It is then appended and the chain is rebuilt.
        /// </summary>
        public void AddProductCouponPriceHistory(ILineItemViewModel lineItemViewModel, CouponItemViewModel couponItemViewModel)
        {
            var existingCoupons = GetExistingCouponPriceHistory(lineItemViewModel);

            if (existingCoupons != null)
            {
                var isCouponExist = existingCoupons.Any(i => i.CouponItemViewModel.CouponCode == couponItemViewModel.CouponCode);
                var currentCoupon = couponItemViewModel?.Coupon?.Code ?? string.Empty;
                var discount = GetCouponDiscount(lineItemViewModel, currentCoupon);

                if (isCouponExist)
                {
                    if (discount == null)
                    {
                        RecalculateCouponPriceHistory(lineItemViewModel);
                    }

                    return;
                }
            }

            var couponDiscountPriceHistory = new CouponDiscountPriceHistoryModel
            {
                ProductPriceHistoryType = ProductPriceHistoryType.Coupon,
                CouponSequence = GetTotalCouponCount(lineItemViewModel),
                CouponItemViewModel = couponItemViewModel
            };

            lineItemViewModel.Product.ProductPriceHistory.Add(couponDiscountPriceHistory);
            RecalculateCouponPriceHistory(lineItemViewModel);

            // For composites, the coupon is also recorded on every product of every component,
            // whether selected or not, through the product-level overload.
            if (!lineItemViewModel.Product.IsComposite)
            {
                return;
            }

            foreach (var compositeComponent in lineItemViewModel.Product.CompositeProductDetails.CompositeComponents)
            {
                foreach (var componentProduct in compositeComponent.Products)
                {
                    AddProductCouponPriceHistory(componentProduct, couponItemViewModel);
                }
            }
        }

        /// <summary>
        /// Product-level variant with no Discounts list. It skips codes that are already present;
        /// otherwise it appends the coupon at the next sequence and rebuilds the chain through the
        /// product overload, which never writes discounts.
        /// </summary>
        public void AddProductCouponPriceHistory(WpProduct product, CouponItemViewModel couponItemViewModel)
        {
            var existingCoupons = GetExistingCouponPriceHistory(product);

            var isCouponExist = existingCoupons != null && existingCoupons.Any(i => i.CouponItemViewModel.CouponCode == couponItemViewModel.CouponCode);

            if (isCouponExist)
            {
                return;
            }

            var couponDiscountPriceHistory = new CouponDiscountPriceHistoryModel
            {
                ProductPriceHistoryType = ProductPriceHistoryType.Coupon,
                CouponSequence = GetTotalCouponCount(product),
                CouponItemViewModel = couponItemViewModel
            };

            product.ProductPriceHistory.Add(couponDiscountPriceHistory);
            RecalculateCouponPriceHistory(product);
        }

        /// <summary>
        /// Only the price histories change. The line item's Discounts keeps its CouponDiscount
        /// until RemoveCouponDiscount or a line-item recalculation removes it.
        /// </summary>
        public void RemoveProductCouponPriceHistory(ILineItemViewModel lineItemViewModel, CouponItemViewModel couponItemViewModel)
        {
            RemoveProductCouponPriceHistory(lineItemViewModel.Product, couponItemViewModel);

            if (!lineItemViewModel.Product.IsComposite)
            {
                return;
            }

            foreach (var compositeComponent in lineItemViewModel.Product.CompositeProductDetails.CompositeComponents)
            {
                foreach (var componentProduct in compositeComponent.Products)
                {
                    RemoveProductCouponPriceHistory(componentProduct, couponItemViewModel);
                }
            }
        }

        /// <summary>
        /// The history is rebuilt from a deep copy without entries for this code. If nothing would
        /// remain, the product is left with an empty history. Entries with an empty code are
        /// never removed.
        /// </summary>
        public void RemoveProductCouponPriceHistory(WpProduct product, CouponItemViewModel couponItemViewModel)
        {
            var couponCode = couponItemViewModel.CouponCode;
            // The entries kept are deep copies. After the history is replaced, objects held
            // elsewhere that came from the old history are no longer part of it.
            var productPriceHistory = product.ProductPriceHistory.DeepClone();

            if (productPriceHistory.IsNullOrEmpty())
            {
                return;
            }

            var newProductPriceHistory = new List<BaseProductPriceHistoryModel>();

            foreach (var priceHistoryItem in productPriceHistory)
            {
                if (priceHistoryItem is CouponDiscountPriceHistoryModel couponPriceHistory)
                {
                    // Both codes must be non-empty and equal for an entry to be dropped.
                    if (!string.IsNullOrEmpty(couponPriceHistory.CouponItemViewModel.CouponCode) && !string.IsNullOrEmpty(couponCode) && couponPriceHistory.CouponItemViewModel.CouponCode.Equals(couponCode))
                    {
                        continue;
                    }
                }

                newProductPriceHistory.Add(priceHistoryItem);
            }

            // Example: removing A from [Variable, Coupon A] leaves [Variable copy], and the
            // recalculation finds no coupons and returns. Removing an absent code still replaces
            // the history with copies and runs the recalculation, because the new list is not
            // empty.
            if (!newProductPriceHistory.IsNullOrEmpty() || newProductPriceHistory.Count < productPriceHistory.Count)
            {
                product.ProductPriceHistory = newProductPriceHistory;

                RecalculateCouponPriceHistory(product);
            }
        }

        /// <summary>
        /// Adds a discount for each coupon entry whose code is not yet in Discounts. Existing
        /// discounts are never updated or removed here, so a coupon whose amount changed keeps its
        /// old discount value.
        /// </summary>
        public void UpsertCouponDiscounts(ILineItemViewModel lineItemViewModel)
        {
            foreach (var baseProductPriceHistoryModel in lineItemViewModel.Product.ProductPriceHistory)
            {
                if (baseProductPriceHistoryModel is CouponDiscountPriceHistoryModel priceHistoryModel)
                {
                    UpsertCouponDiscount(lineItemViewModel, priceHistoryModel);
                }
            }
        }

        /// <summary>
        /// Only the coupon with the highest sequence is synced. Nothing happens when there are no
        /// coupons.
        /// </summary>
        public void UpsertLatestCouponDiscount(ILineItemViewModel lineItemViewModel)
        {
            var priceHistoryModel = GetLatestCoupon(lineItemViewModel);
            if (priceHistoryModel == null)
            {
                return;
            }

            UpsertCouponDiscount(lineItemViewModel, priceHistoryModel);
        }

        /// <summary>
        /// Coupon amounts are treated as percentages, which matches the recalculation. A discount
        /// is added only when no existing coupon discount has this coupon's code.
        /// </summary>
        public void UpsertCouponDiscount(ILineItemViewModel lineItemViewModel, CouponDiscountPriceHistoryModel couponDiscountPriceHistory)
        {
            var couponAmount = couponDiscountPriceHistory.CouponItemViewModel.Coupon.Amount;

            var discount = new CouponDiscount
            {
                Type = "percentage",
                Value = couponAmount,
                Coupon = couponDiscountPriceHistory.CouponItemViewModel
            };

            // The list is created on first use, so a line item with null Discounts gets a new list
            // holding just this discount.
            if (lineItemViewModel.Discounts == null)
            {
                lineItemViewModel.Discounts = new List<Discount>();
            }

            // A stored discount is matched by its coupon view model's CouponCode, and the history
            // entry by its Coupon.Code. When the history entry's code is empty, nothing can match,
            // so each call adds another discount.
            var existingDiscount = lineItemViewModel.Discounts.FirstOrDefault(i => (i is CouponDiscount couponDiscountItem && !string.IsNullOrEmpty(couponDiscountItem.Coupon.CouponCode)) &&
                                                                                   (!string.IsNullOrEmpty(couponDiscountPriceHistory?.CouponItemViewModel?.Coupon?.Code ?? string.Empty)) &&
                                                                                     (couponDiscountPriceHistory?.CouponItemViewModel?.Coupon?.Code ?? string.Empty).Equals(couponDiscountItem.Coupon.CouponCode));

            if (existingDiscount == null)
            {
                lineItemViewModel.Discounts.Add(discount);
            }
        }

        /// <summary>
        /// In default mode, every CouponDiscount is removed and other discounts are kept, changing
        /// the list in place. With the check flag set and coupons present in the history, the
        /// opposite happens: only coupon discounts are kept. For example, [Manual, Coupon A]
        /// becomes [Coupon A]. Null or empty discounts return early.
        /// </summary>
        public void RemoveCouponDiscounts(ILineItemViewModel lineItemViewModel, bool isExistingCouponCheckRequired = false)
        {
            var discounts = lineItemViewModel?.Discounts ?? new List<Discount>();

            var viewModelDiscounts = discounts;

            if (viewModelDiscounts.Count == 0)
            {
                return;
            }

            if (isExistingCouponCheckRequired)
            {
                var couponDiscounts = GetExistingCouponPriceHistory(lineItemViewModel).Count();

                if (couponDiscounts == 0 && viewModelDiscounts.IsNullOrEmpty())
                {
                    viewModelDiscounts.Clear();
                    lineItemViewModel.Discounts = null;
                }
                else if (couponDiscounts != 0 && !viewModelDiscounts.IsNullOrEmpty())
                {
                    var couponDiscountItems = viewModelDiscounts.Where(i => i is CouponDiscount).ToList();

                    viewModelDiscounts.Clear();
                    viewModelDiscounts.AddRange(couponDiscountItems);
                }

                return;
            }

            var nonCouponDiscountItems = viewModelDiscounts.Where(i => i is not CouponDiscount).ToList();

            viewModelDiscounts.Clear();
            viewModelDiscounts.AddRange(nonCouponDiscountItems);
        }

        /// <summary>
        /// Removes coupon discounts whose code equals the given code. The result is written as a
        /// new list built from a deep copy of the original discounts.
        /// </summary>
        public void RemoveCouponDiscount(ILineItemViewModel lineItemViewModel, CouponItemViewModel couponItemViewModel)
        {
            var discounts = lineItemViewModel?.Discounts ?? new List<Discount>();

            var viewModelDiscounts = discounts;

            if (viewModelDiscounts.Count == 0)
            {
                return;
            }

            var couponCode = couponItemViewModel.CouponCode;

            // The result list holds deep copies, so the surviving discounts are new objects.
            var originalDiscounts = viewModelDiscounts.ToList().DeepClone();
            var discountItems = new List<Discount>();

            foreach (var discount in originalDiscounts)
            {
                if (discount is CouponDiscount couponDiscount)
                {
                    if (!string.IsNullOrEmpty(couponDiscount.Coupon.CouponCode) && !string.IsNullOrEmpty(couponCode) && couponDiscount.Coupon.CouponCode.Equals(couponCode))
                    {
                        continue;
                    }
                }

                discountItems.Add(discount);
            }

            // The Discounts property is given a new list rather than edited, so anything still
            // holding the old list keeps the removed discount.
            if (!originalDiscounts.IsNullOrEmpty())
            {
                lineItemViewModel.Discounts = discountItems;
            }
        }

        /// <summary>
        /// Coupons are processed in list order, and each one's sequence is rewritten to its index.
        /// The first coupon starts from the unit price chosen by GetMostPriorProductPrice. Each
        /// later coupon starts from the previous one's discounted price. Example: base 100 with
        /// coupon amounts 10 then 20 gives 100→90, then 90→72. With no coupons, all coupon
        /// discounts are removed from the line item.
        /// </summary>
        public void RecalculateCouponPriceHistory(ILineItemViewModel lineItemViewModel, bool isUpsertDiscountEnabled = true)
        {
            var coupons = GetExistingCouponPriceHistory(lineItemViewModel);
            var totalCoupons = coupons.Count();

            if (totalCoupons == 0)
            {
                RemoveCouponDiscounts(lineItemViewModel);
                return;
            }

            for (var i = 0; i < totalCoupons; i++)
            {
                var couponItem = coupons[i].CouponItemViewModel;

                if (i == 0)
                {
                    // The pre-tax and tax-inclusive starting points are looked up separately. The
                    // tax-inclusive one equals the pre-tax one unless a variable entry holds both
                    // tax-inclusive values.
                    var latestProductPrice = GetMostPriorProductPrice(lineItemViewModel, false);
                    var currentProductPriceInclusiveOfTax = GetMostPriorProductPrice(lineItemViewModel, false, true);

                    coupons[i].CouponSequence = i;
                    coupons[i].ProductTaxInclusivePriceBeforeCouponDiscount = currentProductPriceInclusiveOfTax;
                    coupons[i].ProductPriceBeforeCouponDiscount = latestProductPrice;
                    coupons[i].ProductPriceAfterCouponDiscount = latestProductPrice * (1 - (couponItem.Coupon.Amount / 100));

                    continue;
                }

                var prevCoupon = coupons[i - 1];
                var prevDiscountedProductPrice = prevCoupon.ProductPriceAfterCouponDiscount;
                // The tax-inclusive value carried forward is the previous coupon's tax-inclusive
                // price after its discount.
                var prevTaxInclusiveDiscountedProductPrice = prevCoupon.ProductTaxInclusivePriceBeforeCouponDiscount * (1 - (prevCoupon.CouponItemViewModel.Coupon.Amount / 100));

                coupons[i].CouponSequence = i;
                coupons[i].ProductTaxInclusivePriceBeforeCouponDiscount = prevTaxInclusiveDiscountedProductPrice;
                coupons[i].ProductPriceBeforeCouponDiscount = prevDiscountedProductPrice;
                coupons[i].ProductPriceAfterCouponDiscount = prevDiscountedProductPrice * (1 - (couponItem.Coupon.Amount / 100));
            }

            // When enabled, discounts are added only for codes not already present, so discounts
            // already present are not updated.
            if (isUpsertDiscountEnabled)
            {
                UpsertCouponDiscounts(lineItemViewModel);
            }
        }

        /// <summary>
        /// Same chaining as the line-item overload, but with no Discounts list. With zero coupons
        /// it returns without changing anything.
        /// </summary>
        public void RecalculateCouponPriceHistory(WpProduct product, bool isUpsertDiscountEnabled = true)
        {
            var coupons = GetExistingCouponPriceHistory(product);
            var totalCoupons = coupons.Count();

            if (totalCoupons == 0)
            {
                return;
            }

            for (var i = 0; i < totalCoupons; i++)
            {
                var couponItem = coupons[i].CouponItemViewModel;

                if (i == 0)
                {
                    var latestProductPrice = GetMostPriorProductPrice(product);
                    var currentProductPriceInclusiveOfTax = GetMostPriorProductPrice(product, false, true);

                    coupons[i].CouponSequence = i;
                    coupons[i].ProductTaxInclusivePriceBeforeCouponDiscount = currentProductPriceInclusiveOfTax;
                    coupons[i].ProductPriceBeforeCouponDiscount = latestProductPrice;
                    coupons[i].ProductPriceAfterCouponDiscount = latestProductPrice * (1 - (couponItem.Coupon.Amount / 100));

                    continue;
                }

                var prevCoupon = coupons[i - 1];
                var prevDiscountedProductPrice = prevCoupon.ProductPriceAfterCouponDiscount;
                var prevTaxInclusiveDiscountedProductPrice = prevCoupon.ProductTaxInclusivePriceBeforeCouponDiscount * (1 - (prevCoupon.CouponItemViewModel.Coupon.Amount / 100));

                coupons[i].CouponSequence = i;
                coupons[i].ProductTaxInclusivePriceBeforeCouponDiscount = prevTaxInclusiveDiscountedProductPrice;
                coupons[i].ProductPriceBeforeCouponDiscount = prevDiscountedProductPrice;
                coupons[i].ProductPriceAfterCouponDiscount = prevDiscountedProductPrice * (1 - (couponItem.Coupon.Amount / 100));
            }
        }

        /// <summary>
        /// The count is also used as the next coupon sequence, which matches the index the
        /// recalculation assigns to an appended coupon.
        /// </summary>
        public int GetTotalCouponCount(ILineItemViewModel lineItemViewModel)
        {
            var coupons = GetExistingCouponPriceHistory(lineItemViewModel);

            if (coupons.Any())
            {
                return coupons.Count();
            }

            return 0;
        }

        public int GetTotalCouponCount(WpProduct product)
        {
            var coupons = GetExistingCouponPriceHistory(product);
            if (coupons.Any())
            {
                return coupons.Count();
            }

            return 0;
        }

        /// <summary>
        /// Only cart items are searched. Any other line item yields null. Codes match when the
        /// stored code equals the requested one.
        /// </summary>
        public CouponDiscount GetCouponDiscount(ILineItemViewModel lineItemViewModel, string couponCode)
        {
            if (lineItemViewModel is CartItemViewModel cartItemViewModel)
            {
                var discounts = cartItemViewModel.Discounts;

                if (discounts.IsNullOrEmpty())
                {
                    return null;
                }
                
                foreach (var discount in discounts)
                {
                    if (discount is CouponDiscount couponDiscount)
                    {
                        // A discount with a null coupon is skipped, and empty codes on either side
                        // never match.
                        if (couponDiscount?.Coupon != null && !string.IsNullOrEmpty(couponDiscount.Coupon.CouponCode) && !string.IsNullOrEmpty(couponCode) && couponDiscount.Coupon.CouponCode.Equals(couponCode))
                        {
                            return couponDiscount;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the stored unit discount of the first coupon entry with this code. It gives zero
        /// when there is no such entry or the stored value is null.
        /// </summary>
        public decimal GetCouponDiscountAmount(ILineItemViewModel lineItemViewModel, string couponCode)
        {
            var coupon = GetExistingCoupon(lineItemViewModel, couponCode);
            return coupon?.ProductPriceDiscountUnit ?? decimal.Zero;
        }

        /// <summary>
        /// Each call builds a new list, but its entries are the history's own objects. Changes made
        /// through it, as the recalculation does, therefore update the product's history.
        /// </summary>
        public List<CouponDiscountPriceHistoryModel> GetExistingCouponPriceHistory(ILineItemViewModel lineItemViewModel)
        {
            return lineItemViewModel.Product.ProductPriceHistory.Where(i => i is CouponDiscountPriceHistoryModel).OfType<CouponDiscountPriceHistoryModel>().ToList();
        }

        public List<CouponDiscountPriceHistoryModel> GetExistingCouponPriceHistory(WpProduct product)
        {
            return product.ProductPriceHistory.Where(i => i is CouponDiscountPriceHistoryModel).OfType<CouponDiscountPriceHistoryModel>().ToList();
        }

        /// <summary>
        /// Returns the first coupon entry whose code equals the given one, or null if there is
        /// none.
        /// </summary>
        public CouponDiscountPriceHistoryModel GetExistingCoupon(ILineItemViewModel lineItemViewModel, string couponCode)
        {
            return lineItemViewModel.Product.ProductPriceHistory.OfType<CouponDiscountPriceHistoryModel>().FirstOrDefault(i => i.CouponItemViewModel.CouponCode.Equals(couponCode));
        }

        /// <summary>
        /// Returns the non-excluded coupon with the highest sequence, or null if there is none. A
        /// coupon is excluded when an excluded code equals its code. If several share the top
        /// sequence, the first in list order wins.
        /// </summary>
        public CouponDiscountPriceHistoryModel GetLatestCoupon(ILineItemViewModel lineItemViewModel, IList<CouponItemViewModel> excludedCoupons = null)
        {
            var couponPriceHistory = new List<BaseProductPriceHistoryModel>();

            foreach (var priceHistory in lineItemViewModel.Product.ProductPriceHistory)
            {
                if (priceHistory is CouponDiscountPriceHistoryModel couponDiscountPriceHistoryModel)
                {
                    if (excludedCoupons.IsNullOrEmpty() || !excludedCoupons.Any(i => i.CouponCode.Equals(couponDiscountPriceHistoryModel.CouponItemViewModel.CouponCode)))
                    {
                        couponPriceHistory.Add(priceHistory);
                    }
                }
            }

            if (!couponPriceHistory.Any())
            {
                return null;
            }

            // The recalculation rewrites each sequence to the coupon's list index. So after a
            // recalculation, the highest sequence belongs to the last coupon in list order.
            var latestCouponSequence = couponPriceHistory.OfType<CouponDiscountPriceHistoryModel>().ToList().Max(i => i.CouponSequence);

            return couponPriceHistory.OfType<CouponDiscountPriceHistoryModel>().FirstOrDefault(i => i.CouponSequence == latestCouponSequence);
        }
    }
}
