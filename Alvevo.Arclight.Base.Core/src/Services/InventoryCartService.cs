/*
 * Extends the base cart service for carts whose name contains "StockItemAssemblyCartName"
 * (case-insensitive); all other carts behave exactly as in the base class. For those assembly
 * carts, GetCartAsB2bOrder builds the order through the base class and then sets a temporary
 * stock-item-assembly status. During that build, GetLineItems rebuilds the cart as the first item
 * (the finished good) followed by that item's raw materials. It passes the rebuilt cart to
 * SaveCartIntoLocalDatabase before the base class converts the items into order line items. Static
 * helpers build the delete-confirmation text and the per-unit quantity text for raw-material view
 * models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using Alvevo.Arclight.Base.Core.ViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.SharedLibrary.Models;
using Alvevo.SharedLibrary.Services;
using MvvmCross.ViewModels;

namespace Alvevo.Arclight.Base.Core.Services
{
    /// <summary>
    /// Holds no state of its own and relies on the injected services and protected members of
    /// CartService.
    /// </summary>
    public class InventoryCartService : CartService, IInventoryCartService
    {
        /// <summary>
        /// Forwards every dependency to CartService unchanged and does no other setup.
        /// </summary>
        public InventoryCartService(IDatabaseService database
            , IPaymentMethodFactory paymentMethodFactory
            , ISessionService session
            , IProductIntegrityService productIntegrityService
            , IProductRepository productRepository
            , IStockCountService stockCount
            , ITaxService tax
            , IOrderIntegrityService orderIntegrity
            , IFeeService feeService
            , IBranchRepository branchRepository
            , IUserRepository userRepository
            , IAppConfigurationService appConfiguration
            , ITradeAgreementService tradeAgreement
            , ITermsConditionsService termConditionsService
            , IRewardService reward
            , ISettingsService settings
            , IInvoicePaymentService invoicePayment
            , ILineItemDiscountService lineItemDiscountService
            , IProductManagerService productManagerService
            , ITaskRepository taskRepository
            , ILocationService locationService
            , ITradeAgreementV2Service tradeAgreementV2Service
            , ILineItemPriceExecutor lineItemPriceExecutor)
            : base(database,
                 paymentMethodFactory,
                 session,
                 productIntegrityService,
                 productRepository,
                 stockCount,
                 tax,
                 orderIntegrity,
                 feeService,
                 branchRepository,
                 userRepository,
                 appConfiguration,
                 tradeAgreement,
                 termConditionsService,
                 reward,
                 settings,
                 invoicePayment,
                 lineItemDiscountService,
                 productManagerService,
                 taskRepository,
                 locationService,
                 tradeAgreementV2Service,
                 lineItemPriceExecutor)
        {
        }

        public override WpOrder GetCartAsB2bOrder(string cartName, bool isRedeemMode = false)
        {
            // A null name becomes empty so that the Contains check below cannot throw; the base
            // class therefore receives "" instead of null.
            cartName = cartName ?? "";
            var order = base.GetCartAsB2bOrder(cartName, isRedeemMode);

            // The match is a substring match, so a name such as "myStockItemAssemblyCartName2"
            // also counts as an assembly cart.
            if (cartName.Contains("StockItemAssemblyCartName", StringComparison.OrdinalIgnoreCase))
            {
                // Set after the base order is built, so it overwrites whatever status the base
                // class assigned.
                order.StatusSlug = "temporary-stock-item-assembly";
            }

            return order;
        }
        
        protected override IList<WpLineItem> GetLineItems(Cart cart, bool isRedeemMode = false)
        {
            // A null cart gives an empty name, which is not assembly mode, so the null cart goes
            // to the base implementation.
            var cartName = cart?.CartName ?? "";
            
            var isItemAssemblyMode = cartName.Contains("StockItemAssemblyCartName", StringComparison.OrdinalIgnoreCase);

            if (!isItemAssemblyMode)
            {
                return base.GetLineItems(cart, isRedeemMode);
            }

            // An assembly cart with null or empty Items falls back to the base implementation, so
            // the finished-good lookup below always finds a first item.
            var sourceItems = cart.Items ?? new List<CartLineItem>();
            var anyUnderProductAssembly = sourceItems.Any();

            if (!anyUnderProductAssembly)
            {
                return base.GetLineItems(cart, isRedeemMode);
            }

            var isStockItemAssembly = isItemAssemblyMode;
            
            if (isStockItemAssembly)
            {
                return GetStockItemAssemblyLineItems(cart);   
            }
            
            return base.GetLineItems(cart, isRedeemMode);
        }
        
        /// <summary>
        /// Mutates the given cart. With items [A, B] where A has raw materials [r1, r2], cart.Items
        /// becomes [A, r1, r2], and B is no longer in the cart.
        /// </summary>
        IList<WpLineItem> GetStockItemAssemblyLineItems(Cart cart)
        {
            var items = new List<CartLineItem>();

            var cartLineItem = GetFinishGoodCartLineItemFromCart(cart);

            // Add the original item 
            items.Add(cartLineItem);
            
            var rawMaterialItems = GetRawMaterialCartLineItemsFromFinishGoodLineItem(cartLineItem);

            items.AddRange(rawMaterialItems);

            // The cart's items are replaced before saving, so the stored cart holds the expanded
            // list.
            cart.Items = items;

            SaveCartIntoLocalDatabase(cart, true);
            
            // Redeem mode is always false here, whatever flag the caller passed to GetLineItems.
            return base.GetLineItems(cart, isRedeemMode: false);
        }

        /// <summary>
        /// Returns a new list, so changing it does not change finishGoodItem.RawMaterials; a null
        /// RawMaterials list yields an empty result.
        /// </summary>
        internal static List<CartLineItem> GetRawMaterialCartLineItemsFromFinishGoodLineItem(CartLineItem finishGoodItem)
        {
            // Add the raw materials
            var rawMaterials = finishGoodItem.RawMaterials ?? new List<RawMaterialCartLineItem>();

            var items = new List<CartLineItem>();

            foreach (var rawMaterial in rawMaterials)
            {
                items.Add(rawMaterial);
            }

            return items;
        }
        
        /// <summary>
        /// Builds an order line from one raw-material cart line, using the cart item's own
        /// subtotal, tax and total getters with false passed to each.
        /// </summary>
        WpLineItem CreateRawMaterialOrderLineItem(RawMaterialCartLineItem item, string cartName)
        {
            // Falls back to the item's stored SKU when no Product is loaded.
            var sku = item.ProductSku;
            var product = item.Product;

            if (product != null)
            {
                var isProductVariable = product.IsVariable;
                var parentProductId = item.ProductId;
                var productSku = product.Sku;
                var selectedVariation = _productIntegrity.GetSelectedVariation(product, parentProductId);

                // Variable products take the SKU of the selected variation, or "" if none is
                // found; simple products take the product's own SKU.
                sku = isProductVariable
                    ? selectedVariation?.Sku ?? ""
                    : productSku;
            }

            var lineItem = new WpLineItem
            {
                ProductId = item.ProductId,
                Name = item.ProductDisplayName,
                Sku = sku,
                Quantity = item.Quantity,
                Subtotal = item.GetSubtotal(false),
                SubtotalTax = item.GetSubtotalTax(false),
                Total = item.GetTotal(false),
                TotalTax = item.GetTotalTax(false),
                Product = product,
                UnitPrice = item.ProductUnitPrice,
                Meta = GetLineItemMeta(item, cartName),
                Discounts = item.Discounts?.Select(d => d.ToWpDiscount()).ToList(),
                TaxClass = item.TaxClass,
                TaxRate = item.TaxRate,
                UnitRedeemPoints = item.UnitRedeemPoints,
                Weight = item.Weight * item.Quantity,
                UnitPriceIsOverwritten = item.IsPriceEdited,
            };
            
            _settings.CloudSettings.Ordering.GetSalesReturnValidationMode();

            // Copied only when set, so a line without an id keeps the WpLineItem default.
            if (item.LineItemId != null)
            {
                lineItem.LineItemId = item.LineItemId;
            }

            return lineItem;
        }
        
        /// <summary>
        /// Returns null for a null cart, null Items or an empty list; otherwise it returns the
        /// first item.
        /// </summary>
        internal static CartLineItem GetFinishGoodCartLineItemFromCart(Cart cart)
        {
            var items = cart?.Items ?? new List<CartLineItem>();

            if (items.Count <= 0)
            {
                return null;
            }
            
            var first = items[0];

            return first;
        }
        
        internal static string GetMessageForDeletingRawMaterial(IRawMaterialItemViewModel deleted)
        {
            // Without a view model, a generic confirmation text is shown instead of the formatted
            // one.
            if (deleted == null)
            {
                return AppResource.AreYouSureWantToDeleteThisRawMaterial;
            }
            
            var name = deleted.ProductName;
            var sku = deleted.ProductSku;

            // The format resource receives the name as argument 0 and the SKU as argument 1.
            return string.Format(AppResource.AreYouSureWantToDeleteThisRawMaterialFormat, name, sku);
        }

        internal static string GetRequiredQuantityTextPerOneFinishGood(IRawMaterialItemViewModel source)
        {
            // "N0" rounds to a whole number with group separators, so under an en-US culture 1500
            // with Uom "kg" gives "1 = 1,500 kg".
            var value = source.BillOfMaterialQuantity.ToString("N0");
            var uom = source.Uom;
            return $"1 = {value} {uom}";
        }
    }
}
