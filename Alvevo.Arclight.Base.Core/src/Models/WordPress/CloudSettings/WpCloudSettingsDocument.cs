using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    /// <summary>
    /// Document  Settings
    /// </summary>
    public class WpCloudSettingsDocument
    {
        /// <summary>
        /// Custom Discount
        /// /* [doc->Default->SELECT->value_in_percent]
        /// [json=custom_discount]["mode"]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("custom_discount")]
        public CustomDiscountModel CustomDiscount { get; set; }
    }
}
