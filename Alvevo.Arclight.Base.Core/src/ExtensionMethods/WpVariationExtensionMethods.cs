/*
 * Reads a variation's attribute option by attribute name and tests it against an expected value,
 * ignoring case.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using MvvmCross;
using System;
using System.Linq;

namespace Alvevo.Arclight.Base.Core.ExtensionMethods
{
    public static class WpVariationExtensionMethods
    {
        /// <summary>
        /// Returns the Option of the first attribute whose name passes EqualsIgnoreCase, or null
        /// when none matches.
        /// </summary>
        internal static string GetAttributeOption(this WpVariation variation, string attributeName)
        {
            return variation.Attributes
                .FirstOrDefault(attribute => attribute.Name.EqualsIgnoreCase(attributeName))
                ?.Option;
        }

        internal static bool HasAttributeOption(
            this WpVariation variation,
            string attributeName,
            string option
        )
        {
            // A missing attribute is turned into an empty string, so Equals is never called on
            // null. In that case the result is true only when option is empty too.
            return (variation.GetAttributeOption(attributeName) ?? "")
                .Equals(option, StringComparison.OrdinalIgnoreCase);
        }
    }
}
