/*
 * Reads the site's customization key from JSON and reports whether one specific customization is
 * active. It does this by comparing the key against a fixed name.
 */
using System;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpMobileCustomization
    {
        [JsonProperty("customization")]
        public string Customization { get; set; }


        private readonly string belreVelCustomization = "belrevel";

        public bool IsBelreVelCustomizationEnabled => GetIsSiteCustomizationEnabled(belreVelCustomization);


        /// <summary>
        /// Returns false if either string is null or empty; otherwise it requires an exact match.
        /// </summary>
        private bool GetIsSiteCustomizationEnabled(string customizationSiteName)
        {
            if (string.IsNullOrEmpty(Customization))
            {
                return false;
            }
            if (string.IsNullOrEmpty(customizationSiteName))
            {
                return false;
            }
            // string.Equals is ordinal and case-sensitive, so any difference in casing fails the
            // match.
            return Customization.Equals(customizationSiteName);
        }
    }
}
