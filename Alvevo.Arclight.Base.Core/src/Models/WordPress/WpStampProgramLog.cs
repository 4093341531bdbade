/*
 * Records one account's progress through a stamp program as read from JSON. It inherits WpError,
 * so error fields come back in the same object.
 */
using System;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpStampProgramLog : WpError
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("account_id")]
        public int AccountId { get; set; }
        [JsonProperty("stamp_program_id")]
        public int StampProgramId { get; set; }
        [JsonProperty("document_id")]
        public int? DocumentIdValue { get; set; }
        /// <summary>
        /// A missing or null document_id reads as 0 here, so 0 cannot be told apart from no
        /// document.
        /// </summary>
        public int DocumentId => DocumentIdValue.GetValueOrDefault();
        [JsonProperty("stamp_progression")]
        public int StampProgression { get; set; }
        [JsonProperty("is_stamp_program_completed")]
        public bool IsStampProgramCompleted { get; set; }
        [JsonProperty("recurrence_count")]
        public int RecurrenceCount { get; set; }
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }
        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }
    }
}
