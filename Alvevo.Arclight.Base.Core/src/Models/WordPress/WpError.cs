using System.Collections.Generic;
using System.Net;

using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    /// <summary>
    /// Error body returned by the backend API; LineItemIndex is null when the error is not tied to
    /// a line.
    /// </summary>
    public class WpError
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("line_item_index")]
        public int? LineItemIndex { get; set; }

        private string _message;

        [JsonProperty("message")]
        public string Message
        {
            get { return _message; }
            // Stored decoded, so "&amp;" becomes "&"; decoding an already-decoded message again
            // can alter literal entity text.
            set { _message = WebUtility.HtmlDecode(value); }
        }

        [JsonProperty("data")]
        public IDictionary<string, object> Data { get; set; }
    }
}
