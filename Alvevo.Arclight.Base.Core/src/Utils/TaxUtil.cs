/*
 * Converts prices between tax-exclusive and tax-inclusive amounts, with the rate given as a
 * fraction (0.1 means 10%), and chooses which form to return depending on whether prices are shown
 * with tax.
 */
using Alvevo.SharedLibrary.Utils;
namespace Alvevo.Arclight.Base.Core.Utils
{
    public static class TaxUtil
    {
        /// <summary>
        /// 税込金額を指定税率で割り出し、税抜価格を求める。
        /// 
        /// [言葉の定義]
        /// 税抜・・・単純な商品価格
        /// 税込・・・税込み表示を行うと購入時の金額など
        /// </summary>
        public static decimal GetTaxExclusivePrice(this decimal taxInclusivePrice, decimal taxRate)
        {
            // Example: 110 at rate 0.1 gives 110 / 1.1 = 100; the quotient is not rounded.
            return taxInclusivePrice / (1 + taxRate);
        }

        /// <summary>
        /// 消費税を算出する
        /// </summary>
        public static decimal GetTax(decimal value, decimal taxRate)
        {
            // Returns only the tax portion, e.g. 100 at 0.1 gives 10.
            var tax = value * taxRate;
            return tax;
        }

        /// <summary>
        /// 消費税を算出し、合算した金額を割り出す
        /// 
        /// [言葉の定義]
        /// 税抜・・・単純な商品価格
        /// 税込・・・消費税分が追加された金額
        /// </summary>
        public static decimal GetTaxInclusivePrice(this decimal taxExclusivePrice, decimal taxRate)
        {
            return taxExclusivePrice * (1 + taxRate);
        }

        /// <summary>
        /// 画面表示時に税込み表示必要がある場合はその処理を行った表示変数を返す
        /// </summary>
        public static decimal IncludeTaxForDisplayIfNeeded(decimal value, bool shouldDisplayPriceInclusiveOfTax, decimal taxRate)
        {
            if (!shouldDisplayPriceInclusiveOfTax)
            {
                return MathUtil.RoundForDisplay(value, false);
            }

            // Tax is added before the shared display rounding, so 100 at 0.1 becomes 110 and only
            // then is rounded.
            value = GetTaxInclusivePrice(value, taxRate);
            return MathUtil.RoundForDisplay(value, false);
        }

        /// <summary>
        /// 画面表示時に税込み表示の必要あり場合、税別表示切換え部分の処理を行う
        /// </summary>
        public static decimal ExcludeTaxIfNeeded(decimal value, bool shouldDisplayPriceInclusiveOfTax, decimal taxRate)
        {
            // The result is not rounded: 110 at 0.1 gives 100 when prices include tax, otherwise
            // 110 is returned unchanged.
            if (shouldDisplayPriceInclusiveOfTax)
            {
                return GetTaxExclusivePrice(value,taxRate);
            }
            return value;
        }

    }
}
