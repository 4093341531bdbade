/*
 * Carries a resolved price with its discounts and flags for whether it came from a trade agreement
 * or a price book.
 */
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class PriceAndTradeAgreementInfo
    {
        public decimal Value { get; set; }

        public decimal? SaleValue { get; set; }

        /// <summary>
        /// The sale price wins when present: Value 10 with SaleValue 8 gives 8, and with no sale it
        /// gives 10.
        /// </summary>
        public decimal EffectiveValue => SaleValue ?? Value;

        public IList<Discount> Discounts { get; set; }

        public decimal? OverwrittenBasePriceBeforeDiscount { get; set; }

        public bool IsFromTradeAgreement { get; set; }

        public bool IsFromPriceBook { get; set; }
    }
}
