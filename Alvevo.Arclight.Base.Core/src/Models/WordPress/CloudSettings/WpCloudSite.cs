namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    /// <summary>
    /// Represents a Wordpress Cloud Site
    /// </summary>
    public class WpCloudSite
    {
        /// <summary>
        /// Cloud API Version
        /// </summary>
        [Newtonsoft.Json.JsonProperty("cloud_version")]
        public int CloudVersion { get; set; }


        /// <summary>
        /// Settings for Trade Agreement
        /// </summary>
        [Newtonsoft.Json.JsonProperty("trade_agreement")]
        public WpTradeAgreement TradeAgreement { get; set; }

        /// <summary>
        /// Settings for Incoterm
        /// </summary>
        [Newtonsoft.Json.JsonProperty("incoterm")]
        public WpIncoterm Incoterm { get; set; }

        /// <summary>
        /// Settings for Trip
        /// </summary>
        [Newtonsoft.Json.JsonProperty("trip")]
        public WpTripSettings Trip { get; set; }

        /// <summary>
        /// Settings for Mobile
        /// </summary>
        [Newtonsoft.Json.JsonProperty("mobile")]
        public WpMobileCustomization MobileCustomization { get; set; }


        /// <summary>
        /// Compatibility Settings
        /// </summary>
        [Newtonsoft.Json.JsonProperty("compatibility")]
        public WpCompatibility Compatibility { get; set; }

        /// <summary>
        /// Catalog Settings
        /// </summary>
        [Newtonsoft.Json.JsonProperty("catalog")]
        public WpCatalog Catalog { get; set; }

    }
}
