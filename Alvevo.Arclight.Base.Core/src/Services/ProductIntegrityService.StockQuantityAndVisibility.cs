/*
 * Works out branch-aware stock quantities from product and variation inventory rows, checks
 * whether requested quantities can be ordered, and builds error text for the ones that cannot. It
 * also annotates the catalog: reward, empty and ancestor data on categories, manage-stock on
 * variations, and hidden visibility on products. The public product and variation overloads pass
 * their inventory lists to private helpers, which read stock settings from _settings.
 * GetInvalidProductQuantityMetas filters metas through IsRequestedQuantityValid, and its result
 * has the type the GetErrorTextForInvalidItems overloads take. Visibility depends on both the
 * catalog settings and the app-type flags in _appConfiguration.
 */
using MvvmCross.Commands;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using MvvmCross;
using Alvevo.Arclight.Base.Core.Resources;
using System.Collections.Generic;
using System.Linq;
using Humanizer;
using Alvevo.Arclight.Base.Core.Enums;
using System;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class ProductIntegrityService : IProductIntegrityService
    {
		/// <summary>
		/// Walks the flat category list as a tree. A null category stands for the root with id 0.
		/// IsReward and AncestorIds are passed down to children first, and IsEmpty is then worked
		/// out from the bottom up.
		/// </summary>
		private void AnnotateCategoryRecursively(IList<WpCategory> categories, WpCategory category)
		{
			var categoryId = category?.Id ?? 0;
			// This is a lazy query, so Any, foreach and All each run it again. The results stay
			// the same because the loop sets IsReward, AncestorIds and IsEmpty but never changes
			// ParentCategoryId.
			var subCategories = categories?.Where(c => c.ParentCategoryId == categoryId);

			if (subCategories != null && subCategories.Any())
			{
				foreach (var subCategory in subCategories)
				{
					if (categoryId == 0)
					{
						// Only a top-level category whose name exactly matches "Rewards"
						// (case-sensitive) is marked as a reward. Its descendants pick up the flag
						// through the else branch.
						if (subCategory.Name == "Rewards")
						{
							subCategory.IsReward = true;
						}
						// A top-level category's only ancestor is the root id 0.
						subCategory.AncestorIds = new List<int> { 0 };
					}
					else
					{
						subCategory.IsReward = category.IsReward;
						// The child takes the parent's reward flag, and its ancestor list is built
						// from the parent with GetAncestorIdsIncludingSelf.
						subCategory.AncestorIds = category.GetAncestorIdsIncludingSelf();
					}                    
					// The recursion runs before the IsEmpty check below, so every child's IsEmpty
					// is already set when the parent reads it.
					AnnotateCategoryRecursively(categories, subCategory);
				}

				if (category != null)
				{
					// A category with children is empty only if it has no products of its own and
					// every child is empty. For example, 0 products with children A (empty) and B
					// (3 products) gives false.
					category.IsEmpty = category.ProductsCount == 0 && subCategories.All(c => c.IsEmpty);
				}
			}
			else if (category != null)
			{
				// A leaf category is empty exactly when its product count is zero.
				category.IsEmpty = category.ProductsCount == 0;
			}
		}

		/// <summary>
		/// This only ever sets CatalogVisibility to "hidden". A visible product keeps whatever
		/// value it already had.
		/// </summary>
		private void UpdateProductCatalogVisibility(WpProduct product)
		{
			if (IsVisibleToApp(product))
			{
				return;
			}
			product.CatalogVisibility = "hidden";
		}

        public decimal GetStockQuantity(WpVariation variation)
        {
            // Sums StockQuantity over every inventory row, whatever the branch. A null inventory
            // gives 0.
            return variation.Inventory?.Sum(i => i.StockQuantity) ?? 0;
        }

        public decimal GetStockQuantity(WpProduct product)
        {
            return product.Inventory?.Sum(i => i.StockQuantity) ?? 0;
        }

        public decimal GetStockQuantityBasedOnBranchId(WpProduct product, int branchId, IList<int> branchIdsToShareOverwrite = null)
        {
            // The inventory may be null here; the helper treats a null list as a total of 0.
            var productInventoryList = product?.Inventory;

            return GetStockQuantityBasedOnBranchId(branchId, branchIdsToShareOverwrite, productInventoryList);
        }

        public decimal GetStockQuantityBasedOnBranchId(WpVariation variation, int branchId, IList<int> branchIdsToShareOverwrite = null)
        {
            // Turns the variation inventory into a list, using an empty list when the variation or
            // its inventory is null.
            var productInventoryList = variation?.Inventory?.ToList() ?? new List<WpProductInventory>();

            return GetStockQuantityBasedOnBranchId(branchId, branchIdsToShareOverwrite, productInventoryList);
        }

        public StockQuantityModel GetSellableAndPhysicalStockQuantityBasedOnBranchId(WpProduct product, int branchId, IList<int> branchIdsToShareOverwrite)
        {
            var productInventoryList = product?.Inventory;

            return GetSellableAndPhysicalStockQuantityBasedOnBranchId(branchId, branchIdsToShareOverwrite, productInventoryList);
        }

        public StockQuantityModel GetSellableAndPhysicalStockQuantityBasedOnBranchId(WpVariation variation, int branchId, IList<int> branchIdsToShareOverwrite)
        {
            var productInventoryList = variation?.Inventory?.ToList() ?? new List<WpProductInventory>();

            return GetSellableAndPhysicalStockQuantityBasedOnBranchId(branchId, branchIdsToShareOverwrite, productInventoryList);
        }

        /// <summary>
        /// If branchId is in the share list, rows from every shared branch are summed. For example,
        /// branchId 3 with list [1,3] sums the rows of branches 1 and 3. Otherwise only rows of
        /// branchId are summed, and 0 is replaced by the headquarter id.
        /// EnablePhysicalStockQuantity decides whether PhysicalStockQuantity or StockQuantity is
        /// summed.
        /// </summary>
        private decimal GetStockQuantityBasedOnBranchId(int branchId, IList<int> branchIdsToShareOverwrite, IEnumerable<WpProductInventory> productInventoryList)
        {
            var hasSharedStocksBasedOnBranchId = branchIdsToShareOverwrite?.Any(i => i == branchId) ?? false;
            var enablePhysicalStockQty = _settings.CloudSettings.SettingsStock.EnablePhysicalStockQuantity;
            // Check if branchId is contained in the shared branch ids
            if (hasSharedStocksBasedOnBranchId)
            {
                if (!enablePhysicalStockQty)
                {
                    return productInventoryList?.Where(i => branchIdsToShareOverwrite.Contains(i.BranchId)).Sum(p => p.StockQuantity) ?? 0;
                }

                return productInventoryList?.Where(i => branchIdsToShareOverwrite.Contains(i.BranchId)).Sum(p => p.PhysicalStockQuantity) ?? 0;
            }

            // else display headquarter stockQuantity
            branchId = branchId != 0 ? branchId : _settings.CloudSettings.SettingsStock.HeadquarterBranchId ?? 0;

            if (!enablePhysicalStockQty)
            {
                return productInventoryList?.Where(i => i.BranchId == branchId).Sum(p => p.StockQuantity) ?? 0;
            }

            return productInventoryList?.Where(i => i.BranchId == branchId).Sum(p => p.PhysicalStockQuantity) ?? 0;
        }

        /// <summary>
        /// Uses the same branch choice as the decimal helper, but returns all three sums. The
        /// display value is always StockQuantity here, whatever the physical-stock setting says.
        /// </summary>
        private StockQuantityModel GetSellableAndPhysicalStockQuantityBasedOnBranchId(int branchId, IList<int> branchIdsToShareOverwrite, IEnumerable<WpProductInventory> productInventoryList)
        {
            var hasSharedStocksBasedOnBranchId = branchIdsToShareOverwrite?.Any(i => i == branchId) ?? false;
            // Check if branchId is contained in the shared branch ids
            if (hasSharedStocksBasedOnBranchId)
            {
                var stockQtyToDisplay = productInventoryList?.Where(i => branchIdsToShareOverwrite.Contains(i.BranchId)).Sum(p => p.StockQuantity) ?? 0;
                var sellableStockQtyOfOtherBranch = productInventoryList?.Where(i => branchIdsToShareOverwrite.Contains(i.BranchId)).Sum(p => p.SellableStockQuantity) ?? 0;
                var physicalStockQtyOfOtherBranch = productInventoryList?.Where(i => branchIdsToShareOverwrite.Contains(i.BranchId)).Sum(p => p.PhysicalStockQuantity) ?? 0;
                // The constructor takes its arguments in the order sellable, physical, display.
                return new StockQuantityModel(sellableStockQtyOfOtherBranch, physicalStockQtyOfOtherBranch, stockQtyToDisplay);
            }

            // else display headquarter stockQuantity
            branchId = branchId != 0 ? branchId : _settings.CloudSettings.SettingsStock.HeadquarterBranchId ?? 0;

            var stockQtyToDisplayThisBranch = productInventoryList?.Where(i => i.BranchId == branchId).Sum(p => p.StockQuantity) ?? 0;
            var sellableStockQty = productInventoryList?.Where(i => i.BranchId == branchId).Sum(p => p.SellableStockQuantity) ?? 0;
            var physicalStockQty = productInventoryList?.Where(i => i.BranchId == branchId).Sum(p => p.PhysicalStockQuantity) ?? 0;
            return new StockQuantityModel(sellableStockQty, physicalStockQty, stockQtyToDisplayThisBranch);
        }

        /// <summary>
        /// Copies the variation's inventory rows into a new list, so adding to or removing from the
        /// result leaves the variation's own list unchanged. An unknown variationId, or a product
        /// with no variations, gives an empty list.
        /// </summary>
        public IList<WpProductInventory> GetAllProductInventoriesForVariation(WpProduct product, int variationId)
        {
            var inventoryList = new List<WpProductInventory>();
            var variation = product.Variations?.FirstOrDefault(i => i.Id == variationId);

            if (variation != null)
            {
                var productInventoryList = variation.Inventory;
                if (productInventoryList != null)
                {
                    foreach (var productInventory in productInventoryList)
                    {
                        inventoryList.Add(productInventory);
                    }
                }                
            }
            return inventoryList;
        }

        /// <summary>
        /// For bundles, composites and variable products, marks the variations of each variable
        /// product involved as stock-managed. A product can match more than one of these branches.
        /// </summary>
        private void AnnotateProductManageStock(WpProduct product)
        {
            // bundleProducts
            if (product.IsBundle)
            {
                foreach (var bundleProduct in product.BundleProductDetails.BundleProducts)
                {
                    AnnotateVariationManageStock(bundleProduct.Product);
                }
            }

            // compositeProducts
            if (product.IsComposite && product.CompositeProductDetails != null && !product.CompositeProductDetails.CompositeComponents.IsNullOrEmpty())
            {
                foreach (var compositeComponent in product.CompositeProductDetails.CompositeComponents)
                {
                    foreach (var compositeProduct in compositeComponent.Products)
                    {
                        AnnotateVariationManageStock(compositeProduct);
                    }
                }
            }

            // variableProduct
            if (product.IsVariable)
            {
                AnnotateVariationManageStock(product);
            }
        }

        /// <summary>
        /// Only variable products are changed. Other products passed in from bundles or composites
        /// are left as they are.
        /// </summary>
        private void AnnotateVariationManageStock(WpProduct product)
        {
            if (product.IsVariable)
            {
                foreach (var variation in product.Variations)
                {
                    variation.ManageStock = true;
                }
            }
        }

        /// <summary>
        /// A quantity of zero is always valid. When stock is managed, or the backorder flag was
        /// overridden, the order passes if backorders are allowed, or else if quantity is at most
        /// stock (for example, 5 against 3 without backorders fails). Otherwise the isInStock flag
        /// decides.
        /// </summary>
        public bool IsRequestedQuantityValid(bool productIsBackorderAllowed, decimal quantity, decimal productStockQuantity, bool isManagedStock, bool isInStock, bool productIsBackorderAllowedIsOverwritten = false)
        {
            if (quantity == 0)
            {
                return true;
            }

            if (isManagedStock || productIsBackorderAllowedIsOverwritten)
            {
                // When backorders are allowed this branch returns true, so the stock comparison is
                // skipped.
                return productIsBackorderAllowed 
                    ? productIsBackorderAllowed
                    : quantity <= productStockQuantity;
            }

            return isInStock;
        }

        /// <summary>
        /// Returns InStock as soon as any variation has a positive branch-based quantity, using the
        /// same physical-or-sellable choice as the helper. If none does, BackOrdersAllowed is
        /// returned when any variation allows backorders, and OutOfStock otherwise.
        /// </summary>
        public StockStatus GetWholesaleProductStatusStatusBasedOnBranchId(WpProduct product, int branchId, IList<int> branchIdsToShareOverwrite)
        {
            foreach (var variation in product.Variations)
            {
                if (GetStockQuantityBasedOnBranchId(variation, branchId, branchIdsToShareOverwrite) > 0)
                {
                    return StockStatus.InStock;
                }
            }

            if (product.Variations.Any(v => v.BackordersAllowed))
            {
                return StockStatus.BackOrdersAllowed;
            }

            return StockStatus.OutOfStock;
        }

        private bool IsVisibleToApp(WpProduct product)
        {
            // A missing settings chain makes the expression fall back to true, so the product is
            // visible. Products are filtered only when EnableAppProductVisibility is explicitly
            // true.
            if (!_settings.CloudSettings?.SettingsCatalog?.EnableAppProductVisibility ?? true)
            {
                return true;
            }

            // Each app-type flag is checked against the matching product flag. Any single match
            // makes the product visible.
            if (_appConfiguration.IsDirectOrWhiteLabel && product.IsSalesItem)
            {
                return true;
            }

            if (_appConfiguration.IsRep && product.IsInternalSalesItem)
            {
                return true;
            }

            if (_appConfiguration.IsInventory && product.IsInventoryItem)
            {
                return true;
            }

            if (_appConfiguration.IsDrive && product.IsDriveItem)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sorts invalid items into two groups. Unmanaged items, and managed items with stock of
        /// zero or less, go to "not enough stock". Managed items with positive stock go to "exceeds
        /// stock". The result has up to two sentences separated by a newline, and is an empty
        /// string when no items are given.
        /// </summary>
        public string GetErrorTextForInvalidItems(IList<ProductQuantityMeta> invalidQuantityMetas)
        {
            var quantityExceedsStockLimitForArray = new List<string>();
            var notEnoughStockForArray = new List<string>();

            foreach (ProductQuantityMeta meta in invalidQuantityMetas)
            {
                if (!meta.IsManagedStock)
                {
                    notEnoughStockForArray.Add(meta.ProductName);
                }
                else
                {
                    if (meta.StockCountQuantity <= 0)
                    {
                        notEnoughStockForArray.Add(meta.ProductName);
                        continue;
                    }

                    quantityExceedsStockLimitForArray.Add(meta.ProductName);
                }
            }

            // check if packs exceed stock limit
            var errorText = string.Empty;
            if (quantityExceedsStockLimitForArray.Any())
            {
                var combinedQuantityExceedsStockLimitString = string.Join(", ", quantityExceedsStockLimitForArray.ToArray());
                // For example, names A and B give the resource text followed by " A, B.".
                errorText = AppResource.RequestedQuantityExceedsStockAvailabilityFor + " " + combinedQuantityExceedsStockLimitString + ".";
            }
            // not enough stocks
            if (notEnoughStockForArray.Any())
            {
                if (!string.IsNullOrEmpty(errorText))
                {
                    errorText += "\n";
                }
                var combinedNotEnoughStock = string.Join(", ", notEnoughStockForArray.ToArray());
                errorText += AppResource.NotEnoughStocksFor + " " + combinedNotEnoughStock + ".";
            }

            return errorText;
        }

        public string GetErrorTextForInvalidItems(IList<ProductQuantityMeta> invalidQuantityMetas, string cartName)
        {
            var isValidatePhysicalStocksWhenTransferringToInvoice = this._settings.CloudSettings.Ordering.ValidatePhysicalStocksWhenTransferringToInvoice;
            // A null cartName is treated as empty, so it never counts as a transfer. The substring
            // match ignores case.
            var isTransferRequest = (cartName ?? "").Contains("DocumentTransfer", StringComparison.OrdinalIgnoreCase);

            var quantityExceedsStockLimitForArray = new List<string>();
            var notEnoughStockForArray = new List<string>();

            foreach (ProductQuantityMeta meta in invalidQuantityMetas)
            {
                if (!meta.IsManagedStock)
                {
                    notEnoughStockForArray.Add(meta.ProductName);
                }
                else
                {
                    if (meta.StockCountQuantity <= 0)
                    {
                        notEnoughStockForArray.Add(meta.ProductName);
                        continue;
                    }

                    quantityExceedsStockLimitForArray.Add(meta.ProductName);
                }
            }

            // check if packs exceed stock limit
            var errorText = string.Empty;
            // These totals cover every invalid meta, not only the items that exceed stock. For
            // example, A (qty 5, stock 3) and B (qty 2, stock 0) give qty 7 and stockCount 3.
            var qty = invalidQuantityMetas.Sum(i => i.Quantity);
            var stockCount = invalidQuantityMetas.Sum(i => i.StockCountQuantity);
            if (quantityExceedsStockLimitForArray.Any())
            {
                var combinedQuantityExceedsStockLimitString = string.Join(", ", quantityExceedsStockLimitForArray.ToArray());
                // When physical validation is on, the formatted resources get the totals and
                // names. The transfer check decides whether physical or sellable wording is used.
                if (isValidatePhysicalStocksWhenTransferringToInvoice)
                {
                    if (isTransferRequest)
                        errorText = string.Format(AppResource.RequestedQuantityExceedsPhysicalQuantityFor, qty, stockCount, combinedQuantityExceedsStockLimitString);
                    else
                        errorText = string.Format(AppResource.RequestedQuantityExceedsSellableQuantityFor, qty, stockCount, combinedQuantityExceedsStockLimitString);                    
                }
                else
                {
                    errorText = AppResource.RequestedQuantityExceedsStockAvailabilityFor + " " + combinedQuantityExceedsStockLimitString + ".";
                }
            }
            // not enough stocks
            if (notEnoughStockForArray.Any())
            {
                if (!string.IsNullOrEmpty(errorText))
                {
                    errorText += "\n";
                }
                var combinedNotEnoughStock = string.Join(", ", notEnoughStockForArray.ToArray());
                errorText += AppResource.NotEnoughStocksFor + " " + combinedNotEnoughStock + ".";
            }

            return errorText;
        }

        /// <summary>
        /// Keeps the metas that fail IsRequestedQuantityValid. With no override, each item's own
        /// backorder flag is used. A composite item with an override of false also keeps its own
        /// flag. Any other override replaces the item's flag.
        /// </summary>
        public IList<ProductQuantityMeta> GetInvalidProductQuantityMetas(IList<ProductQuantityMeta> metas, bool? overwriteBackorderAllowed = null)
        {
            return metas.Where(x =>
            {
                var backorderAllowed = (x.IsComposite && overwriteBackorderAllowed == false) || overwriteBackorderAllowed == null
                    ? x.IsBackorderAllowed
                    : overwriteBackorderAllowed.GetValueOrDefault();
                // Passing HasValue as the overridden flag means any override forces the
                // managed-stock path. For example, an unmanaged, non-composite item with an
                // override of false is valid only if quantity is at most StockCountQuantity.
                var isValid = IsRequestedQuantityValid(backorderAllowed, x.Quantity, x.StockCountQuantity, x.IsManagedStock, x.IsInStock, overwriteBackorderAllowed.HasValue);
                return !isValid;
            }).ToList();
        }
    }
}
