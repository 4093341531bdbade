/*
 * Runs the sales-return catalog with the settings changed for minimum stock holding: prices are
 * hidden, composite products are not restricted in the cart, and the cart items are stored under
 * their own cart name. Each product is wrapped in a CatalogMinimumStockHoldingViewModel. Whenever
 * an attribute option is chosen, the base selection logic runs first and the item's quantity is
 * then reset to its minimum stock holding quantity.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels.Catalogs
{
    using System;
    using System.Reactive.Disposables;
    using Alvevo.Arclight.Base.Core.Enums;
    using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
    using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
    using Alvevo.Arclight.Base.Core.Models.WordPress;
    using Alvevo.Arclight.Base.Core.Repositories;
    using Alvevo.Arclight.Base.Core.Services;
    using Alvevo.Arclight.Base.Core.ViewModels.Executors;
    using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
    using Alvevo.Arclight.Base.Core.ViewModels.Results;
    using DynamicData;
    using Xamarin.Forms;

    public class MinimumStockHoldingCatalogViewModel : SalesReturnCatalogViewModel
    {
        public MinimumStockHoldingCatalogViewModel(ICooldownService cooldown, ICatalogService catalog, IFeeService shipping,
            ITaxService tax, ILineItemPriceExecutor lineItemPriceExecutor, IPersonalizedCatalogService personalizedCatalogService,
            IProductRepository productRepository, IPersonalizedCatalogRepository personalizedCatalogRepository,
            IProductIntegrityService productIntegrity, IBranchRepository branchRepository, ICartService cart,
            IOrderRepository orderRepository, IProductManagerService productManager, ITradeAgreementService tradeAgreementService,
            IBarcodeScannerService barcodeScanner, IExternalBarcodeScannerSubscriber externalBarcodeScannerSubscriber, ITradeAgreementV2Service tradeAgreementV2)
            : base(cooldown, catalog, shipping, tax, lineItemPriceExecutor, personalizedCatalogService, productRepository,
                personalizedCatalogRepository, productIntegrity, branchRepository, cart, orderRepository, productManager,
                tradeAgreementService, barcodeScanner, externalBarcodeScannerSubscriber, tradeAgreementV2)
        {
        }

        /// <summary>
        /// Prices are hidden in this catalog, whatever the base catalog would allow.
        /// </summary>
        public override bool CanViewPrice => false;

        protected override IBoCatalogItemViewModel CreateProductItemViewModel(WpProduct product)
        {
            // If building the item fails, the exception goes to HandleExceptionAsync, which is
            // started without being awaited, and the product gets a null item instead of stopping
            // the whole load.
            try
            {
                return new CatalogMinimumStockHoldingViewModel(
                    product, _tax, _lineItemPriceExecutor, ProductIntegrity, Settings, Session, ProductManager, _tradeAgreementService, _tradeAgreementV2Service,
                    Cart);
            }
            catch (Exception ex)
            {
                HandleExceptionAsync(ex);
                return null;
            }
        }

        /// <summary>
        /// Cart operations take this name as the key, so items picked here are kept apart from
        /// other catalogs' carts.
        /// </summary>
        public override string CartName => "MinimumStockHoldingCartName";

        protected override bool ShouldRestrictCompositeProductInCart => false;

        protected override void SelectAttributeOption(string attributeOption)
        {
            // The base selection runs first, so the quantity reset below works on the item after
            // its option has been applied.
            base.SelectAttributeOption(attributeOption);

            var catalogitem = SelectedItem.Item;
            // Only minimum-stock items are reset; any other item type keeps the quantity it
            // already had.
            if (catalogitem is CatalogMinimumStockHoldingViewModel)
            {
                (catalogitem as CatalogMinimumStockHoldingViewModel).Quantity = (catalogitem as CatalogMinimumStockHoldingViewModel).GetMinimumStockHoldingQuantity();
            }
        }
    }
}
