/*
 * Models a stock count event that is read from JSON, stored in the LiteDB collection "wpsce", and
 * also exposed as history data and as an offline record. Status holds one of seven status strings,
 * and GetStatusString turns four of them into localized text. The item list, branch, customer,
 * submission error and offline fields are JSON-ignored, so they are kept only locally.
 * OfflineableDisplayDetails is derived from Branch and ItemList.
 */
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.StockCount
{
    [LiteDbCollectionName("wpsce")]
    public class WpStockCountEvent : ILiteObject, IHistoryData, IOfflineable
    {
        public const string StatusCancelled = "cancelled";
        public const string StatusEnded = "ended";
        public const string StatusStarted = "started";
        public const string StatusApproved = "approved";
        public const string StatusMerged = "merged";
        public const string StatusPending = "pending";
        public const string StatusPendingStarted = "pending-started";

        /// <summary>
        /// ItemList starts empty and OfflineableTimestamp takes the UTC construction time, so a
        /// fresh event can be counted and dated at once.
        /// </summary>
        public WpStockCountEvent()
        {
            ItemList = new List<WpStockCountEventItem>();
            OfflineableTimestamp = DateTime.UtcNow;
        }

        [JsonProperty("branch_id")]
        public int BranchId { get; set; }

        [JsonProperty("current_take_number")]
        public int CurrentTakeNumber { get; set; }

        [BsonId(false)]
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("started_at")]
        public DateTime StartedAt { get; set; }

        /// <summary>
        /// ToLocalTime treats a StartedAt of unspecified kind as UTC before converting.
        /// </summary>
        public DateTime LocalStartedAt => StartedAt.ToLocalTime();

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("event_date")]
        public DateTime? EventDate { get; set; }

        [JsonProperty("supervisor_id")]
        public int SupervisorId { get; set; }

        [JsonIgnore]
        public object LiteDbId => Id;

        /// <summary>
        /// Event 15 gives "WpStockCountEvent_15".
        /// </summary>
        [JsonIgnore]
        public string HistoryComboId => $"{nameof(WpStockCountEvent)}_{Id}";

        /// <summary>
        /// For history purposes, the start time serves as the creation time.
        /// </summary>
        [JsonIgnore]
        public DateTime CreatedAt => StartedAt;

        // Non-JSON properties
        [JsonIgnore]
        [LocalAnnotation]
        public WpBranch Branch { get; set; }

        [JsonIgnore]
        public int? CustomerUserId { get; set; }

        [JsonIgnore]
        public bool IsSubmissionFailed { get; set; }

        [JsonIgnore]
        public string SubmissionErrorMessage { get; set; }

        [JsonIgnore]
        public string OfflineableDisplayName => AppResource.StockCount;

        [JsonIgnore]
        public string OfflineableId { get; set; }

        [JsonIgnore]
        public string OfflineableDisplayDetails
        {
            get
            {
                // A missing branch gives an empty name. An event with 3 items and no branch reads
                // "(3 items)"; with branch Main it reads "Main(3 items)".
                var branchName = this.Branch?.Name ?? string.Empty;

                // Reading this property replaces a null ItemList with an empty list, so the getter
                // can change the object.
                this.ItemList ??= new List<WpStockCountEventItem>();
                var itemCount = this.ItemList.Count;

                return $"{branchName}({itemCount} items)";
            }
            // The setter discards its value; the text is always derived.
            set
            {
            }
        }

        [JsonIgnore]
        public DateTime OfflineableTimestamp { get; set; }

        [JsonIgnore]
        public IList<WpStockCountEventItem> ItemList { get; set; }

        public DocumentTypeEnum DocumentType => DocumentTypeEnum.StockCount;

        public string GetStatusString()
        {
            switch (this.Status)
            {
                case StatusCancelled:
                    return AppResource.Cancelled;
                case StatusEnded:
                    return AppResource.Ended;
                case StatusStarted:
                    return AppResource.Started;
                case StatusApproved:
                    return AppResource.Approved;
                // Merged, pending, pending-started, null and any other status all fall here.
                default:
                    return "N/A";
            }
        }

        public LiteIndex[] GetIndexes()
        {
            return new LiteIndex[] {
                new LiteIndex(nameof(OfflineableId), false),
                new LiteIndex(nameof(Status), false),
                new LiteIndex(nameof(BranchId), false),
                new LiteIndex(nameof(SupervisorId), false),
                new LiteIndex("CustomerId", false)
            };
        }

        /// <summary>
        /// Holds the approved and ended statuses as one set.
        /// </summary>
        public static readonly string[] StatusesForCountAndOrder = {
            StatusApproved, StatusEnded
        };
    }
}
