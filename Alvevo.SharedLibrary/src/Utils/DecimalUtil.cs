/*
 * Parses decimals with TryParse in the current culture and returns a default instead of throwing.
 */
namespace Alvevo.SharedLibrary.Utils
{
    public static class DecimalUtil
    {
        public static decimal Parse(this string value)
        {
            // A default of 0 means .Value is never null, so null or bad text returns 0.
            return Parse(value, default(decimal)).Value;
        }

        public static decimal? Parse(this string value, decimal? defaultValue)
        {
            decimal d;
            if (decimal.TryParse(value, out d))
            {
                return d;
            }
            return defaultValue;
        }
    }
}
