/*
 * Turns text into an int with int.TryParse and returns a caller-chosen default instead of
 * throwing.
 */
namespace Alvevo.Arclight.Base.Core.Utils
{
    public static class IntUtil
    {
        /// <summary>
        /// Null, malformed and overflowing input all return defaultValue.
        /// </summary>
        public static int ParseOrDefault(this string value, int defaultValue = 0)
        {
            if (value == null)
            {
                return defaultValue;
            }

            else if (int.TryParse(value, out int result))
            {
                return result;
            }

            // Reached on parse failure, e.g. "12a", or "3000000000", which exceeds int.MaxValue
            // 2147483647.
            return defaultValue;
        }
    }
}
