/*
 * Declares tax arithmetic on prices: rates and names by tax class, conversion between
 * tax-inclusive and tax-exclusive prices, and a price-after-tax calculation for a product.
 * Conversions by tax class come in decimal and nullable overloads. ExcludeTax returns nothing, so
 * any effect lands on the objects passed in.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
namespace Alvevo.Arclight.Base.Core.Services
{
    public interface ITaxService
    {
        decimal GetPriceAfterTax(decimal price, WpProduct product, decimal? taxRate = null, bool isTaxExclusionCalculatedBypass = false, bool shouldExcludeTax = false);
        decimal GetTaxExclusivePrice(decimal taxInclusivePrice, string taxClass);
        decimal? GetTaxExclusivePrice(decimal? taxInclusivePrice, string taxClass);
        decimal GetTaxRate(string taxClass);
        decimal GetTaxInclusivePrice(decimal value, WpProduct product);
        decimal GetTaxInclusivePrice(decimal taxExclusivePrice, string taxClass);
        decimal? GetTaxInclusivePrice(decimal? taxExclusivePrice, string taxClass);
        string GetTaxName(string taxClass);
        void ExcludeTax(WpProduct product);
        /// <summary>
        /// Differs from the next overload only in taking a single trade-agreement price instead of
        /// a list.
        /// </summary>
        void ExcludeTax(WpProduct product, WpVariation selectedVariation = null,
            Models.WordPress.ProductTradeAgreement.WpTradeAgreementPrice tradeAgreementPrice = null);

        void ExcludeTax(WpProduct product, WpVariation selectedVariation = null,
            System.Collections.Generic.IList<Models.WordPress.ProductTradeAgreement.WpTradeAgreementPrice> tradeAgreementPrices = null);
    }
}
