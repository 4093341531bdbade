using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    /// <summary>
    /// Reply to a tier change request; a Status of "success" means the request was taken.
    /// </summary>
    public class ChangeTierResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
