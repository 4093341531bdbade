/*
 * A pricing group that also carries an optional variation id, which is kept out of JSON.
 */
using Newtonsoft.Json;
using Alvevo.SharedLibrary.Models.Attributes;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpProductPriceBook: WpProductPricingGroup
    {
        [JsonIgnore]
        [LocalAnnotation]
        public int? VariationId { get; set; }
    }
}
