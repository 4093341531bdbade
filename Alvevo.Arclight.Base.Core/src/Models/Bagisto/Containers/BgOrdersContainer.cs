/*
 * Wraps the order list that the API returns under its "data" key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Bagisto.Containers
{
    public class BgOrdersContainer
    {
        [JsonProperty("data")] public IList<BgOrder> Orders { get; set; }
    }
}
