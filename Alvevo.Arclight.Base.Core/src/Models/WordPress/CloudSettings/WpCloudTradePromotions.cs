/*
 * Holds one trade promotion switch, read from the JSON key enable_coupons by Newtonsoft.Json.
 */
namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    /// <summary>
    /// Trade Promotion Settings
    /// </summary>
    public class WpCloudTradePromotions
    {
        [Newtonsoft.Json.JsonProperty("enable_coupons")]
        public bool EnableCoupons { get; set; }
    }
}
