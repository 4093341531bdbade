/*
 * Maps a JSON object with one string for the selected state, one for the unselected state, and a
 * nested WpSpUpdatableDuring object.
 */
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.SettingsPortal
{
    public class WpSpOrderLineItemsAnnotationIcon
    {
        [JsonProperty("selected")]
        public string Selected { get; set; }

        [JsonProperty("not_selected")]
        public string NotSelected { get; set; }

        [JsonProperty("updatable_during")]
        public WpSpUpdatableDuring UpdatableDuring { get; set; }
    }
}
