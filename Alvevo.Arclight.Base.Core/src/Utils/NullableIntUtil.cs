/*
 * Parses an integer string, returning the given default (null unless supplied) when parsing fails,
 * including for null input.
 */
namespace Alvevo.Arclight.Base.Core.Utils
{
    public static class NullableIntUtil
    {
        public static int? ParseOrDefault(string value, int? defaultValue = null)
        {
            if (int.TryParse(value, out int result))
            {
                return result;
            }

            return defaultValue;
        }
    }
}
