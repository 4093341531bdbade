/*
 * Wraps an error response whose data part may carry an action-invalid code, and reads that code
 * without failing when the data part is missing.
 */
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;
using static Alvevo.Arclight.Base.Core.Models.WordPress.WpTimeManagementError;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpTimeManagementError
    {
        [JsonProperty("data")]
        public TimeManagementEntryData Data { get; set; }

        public string GetActionInvalidCode()
        {
            // Returns null when Data is absent.
            return this.Data?.ActionInvalidCode;
        }

        public class TimeManagementEntryData
        {
            [JsonProperty("action_invalid_code")]
            public string ActionInvalidCode { get; set; }
        }
    }
}
