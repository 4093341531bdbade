/*
 * Adapts a stamp coupon for a list row. It keeps the source coupon, the row index and a currency
 * symbol, and overrides the coupon members to read from the source with empty or zero fallbacks.
 * Amount texts prefix the symbol and use two decimals, e.g. symbol "$" with MinimumAmount 10 gives
 * "$ 10.00".
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class ConsumerStampCouponItem : WpConsumerStampCoupon
    {
        public ConsumerStampCouponItem(WpConsumerStampCoupon source, int row, string currencySymbol)
        {
            Source = source;
            Row = row;
            CurrencySymbol = currencySymbol;
        }

        /// <summary>
        /// The instance's own inherited fields are never filled; every overridden member reads this
        /// wrapped source instead.
        /// </summary>
        private WpConsumerStampCoupon Source { get; }
        public int Row { get; }

        /// <summary>
        /// Unlike the members below, this reads Source without a null fallback.
        /// </summary>
        public string QuantityText
            => string.Format(AppResource.StampRewardQuantityFormat, Source.Quantity);

        public string CurrencySymbol { get; }

        public string MinimumSpendText
            => $"{CurrencySymbol} {MinimumAmount:N2}";

        public string CappedAtText
            => $"{CurrencySymbol} {CappedAt:N2}";

        public override string Title => Source?.Title ?? string.Empty;

        public override string Name => Source?.Name ?? string.Empty;

        public override string Code => Source?.Code ?? string.Empty;

        public override decimal MinimumAmount => Source?.MinimumAmount ?? default;

        public override decimal CappedAt => Source?.CappedAt ?? default;

        public override string TileImageUrl => Source?.TileImageUrl ?? string.Empty;

        public override bool IsFullyRedeemed => Source?.IsFullyRedeemed ?? default;
    }
}
