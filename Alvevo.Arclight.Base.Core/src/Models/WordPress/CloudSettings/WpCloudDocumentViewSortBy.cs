/*
 * Describes one sort rule of a document view: a name, a value mapping, and a direction read from
 * the order key.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudDocumentViewSortBy
    {
        public const string SortAscending = "ascending";
        public const string SortDescending = "descending";
        
        public const string KeyDeliveryDateTime = "delivery_date";
        /// <summary>
        /// Unlike the snake_case keys beside it, this key is a readable label with spaces and a
        /// slash, so it has to be matched exactly as written.
        /// </summary>
        public const string KeyPickupDateTime = "Pickup Date/Time";
        public const string KeyCreatedAt = "created_at";
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("data_mapping")] public WpCloudDocumentViewDataMapping DataMapping { get; set; }
        [JsonProperty("order")] public string SortDirection { get; set; }
    }
}
