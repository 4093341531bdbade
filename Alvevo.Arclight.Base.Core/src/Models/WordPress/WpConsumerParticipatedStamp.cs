/*
 * Stamp program as seen by one participating consumer. It adds program logs and a participation
 * status, and keeps the inherited image and milestones out of JSON. Status checks treat null as
 * empty, and an expired status makes the program past regardless of its dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    public class WpConsumerParticipatedStamp : WpStampProgram
    {
        /// <summary>
        /// Overriding with JsonIgnore stops the inherited image and milestone keys from being read
        /// or written for this type.
        /// </summary>
        [JsonIgnore]
        public override WpStampImage Image { get; set; }

        [JsonIgnore]
        public override List<WpMilestone> Milestones { get; set; }

        [JsonProperty("stamp_program_logs")]
        public List<WpStampProgramLog> StampProgramLogs { get; set; }

        [JsonProperty("last_stamp_program_log")]
        public WpStampProgramLog LastStampProgramLog { get; set; }

        [JsonProperty("last_stamp_program_log_created_at")]
        public System.DateTime LastStampProgramLogCreatedAt { get; set; }

        [JsonProperty("participation_status")]
        public string ParticipationStatus { get; set; }

        public bool IsParticipatonEquals(string compared)
        {
            // Compares through EqualsIgnoreCase after replacing a null status with an empty
            // string.
            return (ParticipationStatus ?? "").EqualsIgnoreCase(compared);
        }

        [JsonIgnore]
        public bool IsCompleted => (ParticipationStatus ?? "").Equals("completed", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Returns a new list ordered by log Id ascending, or an empty list when no logs were
        /// received. The stored list keeps its order.
        /// </summary>
        public List<WpStampProgramLog> GetSortedStampProgramLogs()
        {
            return (StampProgramLogs ?? new List<WpStampProgramLog>()).OrderBy(i => i.Id).ToList();
        }

        public override bool IsPast
        {
            get
            {
                // An expired status takes precedence; otherwise the inherited date-based rule
                // decides.
                if (IsParticipatonEquals("expired"))
                {
                    return true;
                }

                return base.IsPast;
            }
        }
    }
}
