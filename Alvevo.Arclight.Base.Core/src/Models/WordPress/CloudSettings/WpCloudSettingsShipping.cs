namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    /// <summary>
    /// Shipping Settings
    /// </summary>
    public class WpCloudSettingsShipping
    {
        /// <summary>
        /// Enable to calculate Shipping Fee based on "Shipping Rules"/"Shipping Table Rates
        /// */ [doc->checkbox]
        /// [json=enable_shipping_table_rates_fee_calculation]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_shipping_table_rates_fee_calculation")]
        public bool EnableShippingTableRatesFeeCalculation { get; set; }


        /// <summary>
        /// Enable Users to Add Shipping Address
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_adding_shipping_address")]
        public WpCloudAppToShow EnableAddingShippingAddress { get; set; }
    }
}
