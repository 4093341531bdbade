/*
 * Describes one committed order line for display and derives its discount, totals and visibility
 * flags from the settable prices and quantity. Price permission is decided once in the
 * constructor, and the discount percentage is delegated to the product integrity service on every
 * read.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class CommittedLineItemParameter
    {
        private readonly IProductIntegrityService _productIntegrity;

        public CommittedLineItemParameter(
            IProductIntegrityService productIntegrity,
            IAppConfigurationService appConfigurationService,
            bool canViewPrice)
        {
            // Prices are allowed only when the caller may view them and the app is not direct B2C;
            // for example canViewPrice true with IsDirectB2C true gives false for both flags
            // below.
            canViewPrice = canViewPrice && !appConfigurationService.IsDirectB2C;

            _productIntegrity = productIntegrity;
            IsShowingPrices = canViewPrice;
            CanViewPrice = canViewPrice;
        }

        public bool IsShowingPrices { get; }
        public bool CanViewPrice { get; }
        public string ProductDisplayName { get; set; }
        public string ProductSku { get; set; }
        /// <summary>
        /// Recomputed on every read from the regular and unit prices, so it follows later changes
        /// to either price.
        /// </summary>
        public decimal ProductDiscountPercentage => _productIntegrity.CalculateDefaultDiscountPercentage(ProductRegularPrice, ProductUnitPrice);
        public decimal ProductRegularPrice { get; set; }
        public decimal ProductUnitPrice { get; set; }
        /// <summary>
        /// A line counts as discounted only when the computed percentage is strictly above zero.
        /// </summary>
        public bool IsProductDiscounted => ProductDiscountPercentage > decimal.Zero;
        public string ProductAttributeOptionName { get; set; }
        public bool IsAttributeOptionVisible => !string.IsNullOrWhiteSpace(ProductAttributeOptionName);
        public string ProductSelectedAttributeOption { get; set; }
        public decimal Quantity { get; set; }
        public string CurrencySymbol { get; set; }
        /// <summary>
        /// Uses the tax-exclusive unit price; for example a unit price of 12.50 and a quantity of 4
        /// give 50.00.
        /// </summary>
        public decimal Total => ProductUnitPrice * Quantity;
        /// <summary>
        /// Same product as Total, but with the tax-inclusive unit price.
        /// </summary>
        public decimal TaxInclusiveTotal => ProductTaxInclusiveUnitPrice * Quantity;
        public decimal ProductTaxInclusiveRegularPrice { get; set; }
        public decimal ProductTaxInclusiveUnitPrice { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add shipment details without a null check.
        /// </summary>
        public IList<ShipmentDetailItemViewModel> ShipmentDetails { get; set; } = new List<ShipmentDetailItemViewModel>();
        public bool ShouldDisplayPriceInclusiveOfTax { get; set; }
        public WpProduct Product { get; set; }
    }
}
