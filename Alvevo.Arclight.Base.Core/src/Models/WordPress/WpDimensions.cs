using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    /// <summary>
    /// Sizes arrive as strings; parse before doing arithmetic, and expect empty values.
    /// </summary>
    public class WpDimensions
    {
        /// <summary>
        /// Product length in cm.
        /// </summary>
        [JsonProperty("length")]
        public string Length { get; set; }
        /// <summary>
        /// Product width in cm.
        /// </summary>
        [JsonProperty("width")]
        public string Width { get; set; }
        /// <summary>
        /// Product height in cm.
        /// </summary>
        [JsonProperty("height")]
        public string Height { get; set; }
    }
}
