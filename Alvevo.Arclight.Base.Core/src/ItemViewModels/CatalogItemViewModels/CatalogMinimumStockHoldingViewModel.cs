/*
 * Builds a catalog line item whose quantity is preset to a minimum stock holding, inheriting the
 * sales-return item behaviour with validation turned off and a fixed cart name. The constructor
 * asks a trade agreement service for that quantity, choosing between a legacy service and a V2
 * service by a cloud site setting. Prices are hidden and tax is forced to zero. Composite products
 * are converted to cart lines through the product manager in sales-return mode, and other products
 * use the inherited conversion.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Executors;
using System;

namespace Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels
{
    public class CatalogMinimumStockHoldingViewModel : CatalogSalesReturnItemViewModel
    {
        ITradeAgreementService _tradeAgreementService;
        ITradeAgreementV2Service _tradeAgreementV2Service;

        public CatalogMinimumStockHoldingViewModel(WpProduct product, ITaxService tax, ILineItemPriceExecutor lineItemPriceExecutor, 
            IProductIntegrityService productIntegrity, 
            ISettingsService settings, ISessionService session, IProductManagerService productManager, 
            ITradeAgreementService tradeAgreementService, ITradeAgreementV2Service tradeAgreementV2Service, ICartService cartService)
            : base(product, SalesReturnValidationMode.None, false, "MinimumStockHoldingCartName", tax, lineItemPriceExecutor, 
                  productIntegrity, settings, session, productManager, cartService)
        {
            // Both services must be assigned before Quantity is computed on the next lines,
            // because GetMinimumStockHoldingQuantity calls through them.
            _tradeAgreementService = tradeAgreementService;
            _tradeAgreementV2Service = tradeAgreementV2Service;
            Quantity = GetMinimumStockHoldingQuantity();
            ShowUomQty = true;
        }

        public decimal GetMinimumStockHoldingQuantity()
        {
            try
            {
                // The same trailing argument 0 goes to both services, so the legacy and V2 paths
                // are called alike.
                return IsTradeAgreementV2Enabled ? GetMinimumStockHoldingQuantityV2() : _tradeAgreementService.GetMinimumStockHoldingQuantity(Product, SelectedVariationId, 0);
            }
            catch (Exception ex)
            {
                // Any failure is logged and yields 0, so a service error leaves the item at
                // quantity zero instead of breaking construction.
                PrintingService.PrintDebugInfo(ex);
                return 0;
            }
        }

        /// <summary>
        /// Tax is zero for every product, whatever its own tax settings.
        /// </summary>
        protected override decimal GetTaxRate(WpProduct product)
        {
            return 0;
        }

        public override bool CanViewPrice => false;

        public override string CartName => "MinimumStockHoldingCartName";

        public override bool CanAddToCart => true;

        public override CartLineItem ToCartItem()
        {
            if (Product.IsComposite)
            {
                // Passing the item as ILineItemViewModel lets the product manager read its
                // line-item values.
                ILineItemViewModel variable = this;                
                var attribute = new WpProductAttribute
                {
                    Name = VisibleAttributeOptionName,
                    Options = VisibleAttributeOptions
                };
                
                return ProductManager.ToCartItem(Tax, variable, Session.SelectedCustomer, attribute, SelectedVisibleAttributeOption, Discounts, 0, Mode.SalesReturn);
            }

            return base.ToCartItem();          
        }

        /// <summary>
        /// A null anywhere along the settings chain compares unequal to true, so the legacy service
        /// is used.
        /// </summary>
        public bool IsTradeAgreementV2Enabled => Settings?.CloudSettings?.Site?.TradeAgreement?.IsEnabled == true;

        private decimal GetMinimumStockHoldingQuantityV2()
        {
            // The quantity depends on the customer currently selected in the session and on the
            // selected variation.
            WpUser user = Session.SelectedCustomer;
            TradeAgreementDependentVariableModel dependentParameters = new TradeAgreementDependentVariableModel()
            {
                Product = Product,
                Variation = SelectedVariation,
                User = user
            };
            
            return _tradeAgreementV2Service.GetMinimumStockHoldingQuantity(dependentParameters, 0);
        }
    }
}
