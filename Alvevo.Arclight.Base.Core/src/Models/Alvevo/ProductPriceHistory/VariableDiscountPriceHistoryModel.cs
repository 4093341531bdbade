/*
 * Price-history entry for a variable discount: regular and unit prices, optional tax-inclusive
 * versions of both, a tax class, and a nullable flag for showing prices inclusive of tax.
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo.ProductPriceHistory
{
    public class VariableDiscountPriceHistoryModel : BaseProductPriceHistoryModel
    {
        public decimal ProductRegularPrice { get; set; }
        public decimal ProductUnitPrice { get; set; }
        public bool? ShouldDisplayPriceInclusiveOfTax { get; set; }
        public decimal? ProductTaxInclusiveRegularPrice { get; set; }
        public decimal? ProductTaxInclusiveUnitPrice { get; set; }
        public string TaxClass { get; set; }
    }
}
