/*
 * Trip record that is read from and sent to the trips API by JSON name and stored in a LiteDB
 * collection named by the attribute. The offline-queue properties are JSON-ignored, so they never
 * reach the server. UpdateFrom refreshes the server-owned fields in place from another trip.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.Laravel
{
    [LiteDbCollectionName("lvt")]
    public class LvTrip : ILiteObject, IOfflineable
    {
        public const string PlannedStatus = "planned";
        public const string DraftStatus = "draft";
        public const string CancelledStatus = "cancelled";
        public const int TripFetchingLimitForHistoryPage = 30;

        /// <summary>
        /// Returns the boxed API Id as the LiteDB identifier; JsonIgnore keeps it out of API
        /// payloads.
        /// </summary>
        [JsonIgnore] public object LiteDbId => Id;
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("representative_id")] public int RepresentativeId { get; set; }
        [JsonProperty("status")] public string Status { get; set; }
        [JsonProperty("started_at_scheduled")] public DateTime StartedAtScheduled { get; set; }
        [JsonProperty("started_at")] public DateTime? StartedAt { get; set; }
        [JsonProperty("ended_at")] public DateTime? EndedAt { get; set; }
        [JsonProperty("tasks")] public IList<WpTask> Tasks { get; set; }
        /// <summary>
        /// JsonProperty lets deserialization fill this property despite its internal setter, while
        /// other assemblies can only read it.
        /// </summary>
        [JsonProperty("trip_of_day")] public int TripOfDay { get; internal set; }

        [JsonIgnore] public DateTime OfflineableTimestamp { get; set; }
        [JsonIgnore] public string OfflineableId { get; set; }
        [JsonIgnore] public string SubmissionErrorMessage { get; set; }
        [JsonIgnore] public bool IsSubmissionFailed { get; set; }
        [JsonIgnore] public string OfflineableDisplayName { get; set; }
        [JsonIgnore] public string OfflineableDisplayDetails { get; set; }
        /// <summary>
        /// Internal setters mean only this assembly can change these state flags.
        /// </summary>
        [JsonIgnore] public bool IsUploaded { get; internal set; }
        [JsonIgnore] public bool IsEdited { get; internal set; }
        [JsonIgnore] public bool ShouldCreate { get; internal set; }

        /// <summary>
        /// Returns an empty array, so no secondary indexes are requested for this collection.
        /// </summary>
        public LiteIndex[] GetIndexes()
        {
            return Array.Empty<LiteIndex>();
        }

        /// <summary>
        /// Copies the server fields but leaves Id, TripOfDay and all offline-queue state unchanged,
        /// so a local record keeps its identity and submission flags. Tasks is assigned by
        /// reference, so both trips share the same list afterwards.
        /// </summary>
        public void UpdateFrom(LvTrip trip)
        {
            RepresentativeId = trip.RepresentativeId;
            Status = trip.Status;
            StartedAtScheduled = trip.StartedAtScheduled;
            StartedAt = trip.StartedAt;
            EndedAt = trip.EndedAt;
            Tasks = trip.Tasks;
        }
    }
}
