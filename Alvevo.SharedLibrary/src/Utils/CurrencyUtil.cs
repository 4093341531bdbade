/*
 * Formats a decimal with a currency symbol and parses such text back through DecimalUtil.
 */
using System.Text.RegularExpressions;

namespace Alvevo.SharedLibrary.Utils
{
    public static class CurrencyUtil
    {
        public static string GetValueWithCurrency(this decimal value, string currencySymbol)
        {
            currencySymbol = currencySymbol ?? string.Empty;

            // 12.5 with "$" gives "$12.50". For -3, the symbol goes in at index 1, after the minus
            // sign, giving "-$3.00", which assumes the culture puts the sign first.
            bool isFrontCurrency = value > -0.005m;

            return value.ToString("N").Insert(isFrontCurrency ? 0 : 1, currencySymbol);
        }

        public static decimal GetValueFromStringWithCurrency(this string valueWithCurrencySymbol)
        {
            // https://stackoverflow.com/a/2422476
            var regex = new Regex(@"[^-\d\n.]+");
            // Removes everything except digits, '-', '.' and newlines, so "$1,234.50" becomes
            // "1234.50". Text that still doesn't parse gives 0, and a null input throws.
            return DecimalUtil.Parse(regex.Replace(valueWithCurrencySymbol, string.Empty));
        }
    }
}
