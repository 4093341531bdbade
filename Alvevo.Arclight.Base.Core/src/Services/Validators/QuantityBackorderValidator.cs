/*
 * Checks each order line's quantity against branch stock before a transaction goes through, and
 * returns a failure result with error text when any product would be oversold where backorders are
 * not allowed. ShouldRun must be called first, because it stores the cart name and derived flags
 * that Validate reads later. Validate picks one of two modes from the stock settings. Both modes
 * merge order lines into ProductQuantityMeta entries, find a stock count for each, and pass the
 * list to the product integrity service, which picks out the invalid entries and builds the
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public class QuantityBackorderValidator : ITransactionValidator
    {
        private readonly IProductIntegrityService _productIntegrity;
        private readonly ISettingsService _settings;
        private readonly ISessionService _session;
        private readonly ICartService _cart;
        /// <summary>
        /// Set in ShouldRun and read by the Validate paths, so this validator instance keeps
        /// per-call state between the two calls.
        /// </summary>
        private string CartName { get; set; }
        private bool IsDocumentTransferCart { get; set; }
        private bool IsEditCart { get; set; }
        private bool EnableValidatePhysicalStocksWhenTransferringToInvoice { get; set; }

        public QuantityBackorderValidator(IProductIntegrityService productIntegrity, ISettingsService settings, ISessionService session, ICartService cart)
        {
            _productIntegrity = productIntegrity;
            _settings = settings;
            _session = session;
            _cart = cart;
        }

        public bool ShouldRun(WpOrder order, string cartName)
        {
            CartName = cartName;
            // A null cart name counts as "not a document transfer" here.
            IsDocumentTransferCart = (CartName ?? "").Contains("DocumentTransfer", StringComparison.OrdinalIgnoreCase);
            IsEditCart = cartName.Contains("_Edit", StringComparison.OrdinalIgnoreCase);
            EnableValidatePhysicalStocksWhenTransferringToInvoice = _settings.CloudSettings.Ordering.ValidatePhysicalStocksWhenTransferringToInvoice;

            // The order itself can ask to skip this check, whatever the cart.
            if (order.IsQuantityBackorderValidatorBypass)
            {
                return false;
            }

            // The check runs for every cart except one whose name is exactly
            // "MinimumStockHoldingCartName", ignoring case.
            return !cartName.Equals("MinimumStockHoldingCartName", StringComparison.OrdinalIgnoreCase);
        }

        public ValidatorResult Validate(WpOrder order)
        {
            var advanceUomStockModeEnabled = _settings?.CloudSettings?.SettingsStock?.EnableAdvancedUomStockQuantity;
            // Comparing with true sends a null anywhere in the settings chain, as well as false,
            // to basic mode.
            if (advanceUomStockModeEnabled != true)
            {
                return ValidateBasicUomMode(order);
            }

            return ValidateAdvancedUomMode(order);
        }

        /// <summary>
        /// Merges lines by variation id only, so lines for the same variation add their quantities
        /// as they stand, with no unit conversion.
        /// </summary>
        public ValidatorResult ValidateAdvancedUomMode(WpOrder order)
        {
            var items = order.LineItems;
            var branchId = order.FromBranchId;
            var stockCountBranchIds = _settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering;
            var metas = new List<ProductQuantityMeta>();

            // Physical stock is used instead of sellable stock only when all three hold: the
            // order's document type slug contains "invoice" (case-sensitive), the cart is a
            // document transfer cart, and the setting is on.
            var isInvoiceTransfer = (order?.DocumentTypeSlug ?? "").Contains("invoice") && IsDocumentTransferCart && EnableValidatePhysicalStocksWhenTransferringToInvoice;
            foreach (var item in items)
            {
                var product = item.Product;
                var variationId = item.ProductId.GetValueOrDefault();
                var matchVariation = metas.FirstOrDefault(x => x.Id == variationId);

                if (matchVariation == null)
                {
                    var productName = product.Name;
                    var backOrder = product.BackordersAllowed;
                    var manageStock = product.ManageStock;
                    var inStock = product.InStock;
                    // On an edit cart only the change is checked: a line edited from 3 to 5 checks
                    // 2 units, and a reduction gives a negative quantity.
                    var quantity = IsEditCart ? item.Quantity - item.UneditedQuantity : item.Quantity;
                    decimal stockCount;

                    // Bundle and composite parents are checked with the parent product's own flags
                    // and stock. Other lines use the matching variation, and when it is absent the
                    // flags become false and the stock lookup gets null.
                    if (item.IsBundleParent || item.IsCompositeParent)
                    {
                        var stockQuantityModel = _productIntegrity.GetSellableAndPhysicalStockQuantityBasedOnBranchId(product, branchId, stockCountBranchIds);
                        var physicalStockQuantity = stockQuantityModel?.PhysicalStockQuantity ?? 0;

                        // A missing stock model counts as 0 stock.
                        stockCount = isInvoiceTransfer ? physicalStockQuantity : stockQuantityModel?.StockQuantity ?? 0;
                    }
                    else
                    {
                        var productVariation = product.Variations?.FirstOrDefault(v => v.Id == variationId);

                        manageStock = productVariation?.ManageStock ?? false;
                        backOrder = productVariation?.BackordersAllowed ?? false;
                        inStock = productVariation?.InStock ?? false;

                        var stockQuantityModel = _productIntegrity.GetSellableAndPhysicalStockQuantityBasedOnBranchId(productVariation, branchId, stockCountBranchIds);
                        var physicalStockQuantity = stockQuantityModel?.PhysicalStockQuantity ?? 0;

                        stockCount = isInvoiceTransfer ? physicalStockQuantity : stockQuantityModel?.StockQuantity ?? 0;
                    }

                    // Meta values come from the first line seen for this variation.
                    metas.Add(new ProductQuantityMeta(variationId, productName, quantity, stockCount, backOrder, manageStock, inStock, item.IsCompositeParent));
                }
                else
                {
                    // A later line for the same variation adds its full Quantity, without the
                    // edit-cart adjustment.
                    matchVariation.Quantity += item.Quantity;
                }
            }

            var isInvoiceCart = _cart.GetCartDocumentType(CartName) == "Invoice";
            // The van-sales backorder override is passed only when the current user is a van sales
            // rep and the cart's document type is "Invoice"; otherwise null goes to the integrity
            // check.
            var overwriteVanSalesBackorder = _session.CurrentUser.IsVanSalesRep && isInvoiceCart ? _settings.CloudSettings.SettingsCatalog.VanSalesBackordersAllowedOverwrite : null;
            var invalidMetas = _productIntegrity.GetInvalidProductQuantityMetas(metas, overwriteVanSalesBackorder);

            if (invalidMetas.Any())
            {
                var errorMessage = _productIntegrity.GetErrorTextForInvalidItems(invalidMetas, CartName);
                // The first argument true marks the order as failing validation.
                return new ValidatorResult(true, errorMessage);
            }

            return new ValidatorResult(false, null);
        }

        /// <summary>
        /// Merges lines by product id and conversion rate group, so different units of the same
        /// product share one stock check, converted to the unit of the first line in the group.
        /// </summary>
        public ValidatorResult ValidateBasicUomMode(WpOrder order)
        {
            var items = order.LineItems;
            var branchId = order.FromBranchId;
            var stockCountBranchIds = _settings.CloudSettings.SettingsCatalog.ShareBranchIdsInventoryDuringOrdering;
            var metas = new List<ProductQuantityMeta>();

            var isInvoiceTransfer = (order?.DocumentTypeSlug ?? "").Contains("invoice") && IsDocumentTransferCart && EnableValidatePhysicalStocksWhenTransferringToInvoice;
            foreach (var item in items)
            {
                var product = item.Product;
                var variationId = item.ProductId.GetValueOrDefault();
                var productVariation = product.Variations?.FirstOrDefault(ev => ev.Id == variationId);
                // Two lines whose variations both lack a conversion rate group, or are not found,
                // merge when the product id matches, since both sides are null.
                var matchVariation = metas.FirstOrDefault(x => x.ProductId == product.Id && x.ConversionRateGroup == productVariation?.ConversionRateGroup);

                if (matchVariation == null)
                {
                    var productName = product.Name;
                    var backOrder = product.BackordersAllowed;
                    var manageStock = product.ManageStock;
                    var inStock = product.InStock;
                    // On an edit cart the first line of a group contributes only its change from
                    // the unedited quantity.
                    var quantity = IsEditCart ? item.Quantity - item.UneditedQuantity : item.Quantity;
                    decimal stockCount;

                    if (item.IsBundleParent || item.IsCompositeParent)
                    {
                        var stockQuantityModel = _productIntegrity.GetSellableAndPhysicalStockQuantityBasedOnBranchId(product, branchId, stockCountBranchIds);
                        var physicalStockQuantity = stockQuantityModel?.PhysicalStockQuantity ?? 0;
                        stockCount = isInvoiceTransfer ? physicalStockQuantity : stockQuantityModel?.StockQuantity ?? 0;
                    }
                    else
                    {
                        var productVariationInner = product.Variations?.FirstOrDefault(v => v.Id == variationId);

                        manageStock = productVariationInner?.ManageStock ?? false;
                        backOrder = productVariationInner?.BackordersAllowed ?? false;
                        inStock = productVariationInner?.InStock ?? false;

                        var stockQuantityModel = _productIntegrity.GetSellableAndPhysicalStockQuantityBasedOnBranchId(productVariationInner, branchId, stockCountBranchIds);
                        var physicalStockQuantity = stockQuantityModel?.PhysicalStockQuantity ?? 0;

                        stockCount = isInvoiceTransfer ? physicalStockQuantity : stockQuantityModel?.StockQuantity ?? 0;
                    }

                    // ConversionRateGroup is stored so later lines of the same product can match
                    // this entry.
                    metas.Add(new ProductQuantityMeta
                    {
                        ProductId = product.Id,
                        Id = variationId,
                        ConversionRateGroup = productVariation?.ConversionRateGroup,
                        ProductName = productName,
                        Quantity = quantity,
                        StockCountQuantity = stockCount,
                        IsBackorderAllowed = backOrder,
                        IsManagedStock = manageStock,
                        IsInStock = inStock,
                        IsComposite = item.IsCompositeParent
                    });
                }
                else
                {
                    // The stored entry's conversion rate is looked up again from its variation id,
                    // and a rate of 1 is used when it is missing.
                    var existMetaVariation = product.Variations?.FirstOrDefault(ex => ex.Id == matchVariation.Id);
                    var previousConvesionRate = existMetaVariation?.ConversionRate ?? 1;
                    var currentConversionRate = productVariation?.ConversionRate ?? 1;

                    // Later lines are scaled into the first line's unit: with 2 of a rate-1
                    // variation stored, 1 of a rate-12 variation adds 1 × 12 / 1, giving 14.
                    matchVariation.Quantity += item.Quantity * currentConversionRate / previousConvesionRate;
                }
            }

            // The result is built the same way as in advanced mode: van sales override, invalid
            // entries, then error text for the cart.
            var isInvoiceCart = _cart.GetCartDocumentType(CartName) == "Invoice";
            var overwriteVanSalesBackorder = _session.CurrentUser.IsVanSalesRep && isInvoiceCart ? _settings.CloudSettings.SettingsCatalog.VanSalesBackordersAllowedOverwrite : null;
            var invalidMetas = _productIntegrity.GetInvalidProductQuantityMetas(metas, overwriteVanSalesBackorder);

            if (invalidMetas.Any())
            {
                var errorMessage = _productIntegrity.GetErrorTextForInvalidItems(invalidMetas, CartName);
                return new ValidatorResult(true, errorMessage);
            }

            return new ValidatorResult(false, null);
        }
    }
}
