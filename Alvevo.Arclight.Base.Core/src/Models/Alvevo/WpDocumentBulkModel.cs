/*
 * A JSON shape carrying a list of documents with one key, type and value. The StatusKey and
 * StatusType constants hold fixed strings that nothing in this class assigns.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class WpDocumentBulkModel
    {
        public const string StatusKey = "status";

        public const string StatusType = "field";

        [JsonProperty("documents")]
        public IList<WpDocumentBulk> DocumentsBulk { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
