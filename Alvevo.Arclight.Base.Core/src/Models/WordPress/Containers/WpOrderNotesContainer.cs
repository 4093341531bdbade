/*
 * Wraps the list of order notes under the JSON key order_notes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Containers
{
    public class WpOrderNotesContainer
    {
        [JsonProperty("order_notes")]
        public IList<WpOrderNote> OrderNotes { get; set; }
    }
}
