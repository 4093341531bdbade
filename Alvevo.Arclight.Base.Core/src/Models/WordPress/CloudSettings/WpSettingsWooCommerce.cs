/*
 * Holds the WooCommerce settings section, which is its list of taxes.
 */
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpSettingsWooCommerce
    {
        [Newtonsoft.Json.JsonProperty("taxes")]
        public IList<WpTax> Taxes { get; set; }
    }
}
