using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    /// <summary>
    /// A fee line of an order, such as a rounding adjustment or a payment amount; its Total adds
    /// to the order total.
    /// </summary>
    public class WpFeeLine
    {
        /// <summary>
        /// Set once the store has saved the line; sending it back updates that line.
        /// </summary>
        [JsonProperty("id")]
        public int? Id { get; set; }

        [JsonProperty("name")]
        public string Title { get; set; }

        [JsonProperty("total")]
        public decimal Total { get; set; }
    }
}
