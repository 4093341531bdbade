/*
 * Task payload that is stored locally in LiteDB and posted as JSON. The local key Id is a string
 * built from customer, type and timestamp. It is kept separate from the server's numeric id, which
 * lives in IdFromCloud, and is excluded from JSON. The constructors preset TaskData with a
 * product-data object for one task type and leave it null for the others.
 */
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;
using System;

namespace Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload
{
    [LiteDbCollectionNameV2("lvtk")]
    public class LvTask : ILiteObject
    {
        [JsonProperty("timestamp_scheduled")] public DateTime? TimestampScheduled { get; set; }
        [JsonProperty("timestamp")] public DateTime? Timestamp { get; set; }
        [JsonProperty("id")] public int IdFromCloud { get; set; }
        /// <summary>
        /// BsonId(false) makes this the document key with no automatic generation, so it must be
        /// set before the task is stored.
        /// </summary>
        [BsonId(false)][JsonIgnore] public string Id { get; set; }
        [JsonProperty("customer_id")] public int? CustomerId { get; set; }
        [JsonProperty("type")] public string TaskType { get; set; }
        [JsonProperty("representative_id")] public int RepresentativeId { get; set; }
        [JsonProperty("data")] public object TaskData { get; set; }
        [JsonIgnore] public string OfflineableId { get; set; }
        [JsonIgnore] public object LiteDbId => Id;
        [JsonIgnore] public bool IsUploaded { get; set; }
        [JsonIgnore] public bool IsFromCloud { get; set; }
        [JsonProperty("device_id")] public string DeviceId { get; set; }
        [JsonProperty("journey_plan_id")] public int JourneyPlanId { get; set; }
        [JsonProperty("journey_plan_task_id")] public int JourneyPlanTaskId { get; set; }

        public LiteIndex[] GetIndexes()
        {
            return new[]
{
                new LiteIndex(nameof(Timestamp), false),
                new LiteIndex(nameof(TimestampScheduled), false),
                new LiteIndex(nameof(OfflineableId), false),
            };
        }

        public string GenerateUniqueId()
        {
            // Example: customer 42 and type check_in give "42_check_in_" followed by the timestamp
            // in yyyy-MM-dd-HH-mm-ss form. With no customer, the id starts with an underscore. A
            // null Timestamp formats as DateTime.MinValue, and ids differ only down to the second.
            var customerId = CustomerId.HasValue ? CustomerId.ToString() : string.Empty;
            return customerId + "_" + TaskType + "_" +
                   Timestamp.GetValueOrDefault().ToString("yyyy-MM-dd-HH-mm-ss");
        }

        public LvTask()
        {
            // TaskType is still null here, so no case matches and TaskData stays null.
            InitialiseTaskData(TaskType);
        }

        public LvTask(DateTime timestamp, string taskType, int? customerUserId = null)
        {
            // Timestamp and TaskType must be assigned before GenerateUniqueId runs, because it
            // reads both to build Id.
            InitialiseTaskData(taskType);
            Timestamp = timestamp;
            TaskType = taskType;
            CustomerId = customerUserId;
            Id = GenerateUniqueId();
        }

        private void InitialiseTaskData(string taskType)
        {
            switch (taskType)
            {
                // Only this type gets a preset LvTaskProductData; any other type leaves TaskData
                // as it was.
                case "share_of_shelf_advanced":
                    TaskData = new LvTaskProductData();
                    break;
            }
        }
    }
}
