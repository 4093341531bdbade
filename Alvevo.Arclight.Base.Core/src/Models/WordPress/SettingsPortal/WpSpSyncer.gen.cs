/*
 * Groups syncer settings into four sections keyed general, orders, products and users. Newtonsoft
 * fills each nested object from its key, and a missing key leaves that section null.
 */
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal {
    public class WpSpSyncer
    {

        [JsonProperty("general")]
        public WpSpSyncerGeneral General { get; set; }

        [JsonProperty("orders")]
        public WpSpSyncerOrder Orders { get; set; }

        [JsonProperty("products")]
        public WpSpSyncerProduct Products { get; set; }

        [JsonProperty("users")]
        public WpSpSyncerUser Users { get; set; }
    }

}
