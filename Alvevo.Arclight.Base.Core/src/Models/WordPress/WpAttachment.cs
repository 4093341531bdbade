/*
 * Attachment record with an id, remark, URL, key and date. Two key constants are provided that a
 * Key value can be matched against.
 */
using Newtonsoft.Json;
using System;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpAttachment
    {
        public const string LiveStatementOfAccountKey = "LiveStatementOfAccount";

        public const string StatementOfAccountKey = "StatementOfAccount";

        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("remark")]
        public string Remark { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }
        [JsonProperty("date")]
        public DateTime Date { get; set; }

        /// <summary>
        /// Builds an absolute Uri from Url. A null Url throws ArgumentNullException, and a relative
        /// or malformed one throws UriFormatException.
        /// </summary>
        public Uri GetUri()
        {
            return new Uri(Url, UriKind.Absolute);
        }
    }
}
