/*
 * A single named incoterm option read from JSON.
 */
namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpIncotermItem
    {
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }
    }
}
