/*
 * Reduced task shape that carries WpTaskDataBackwardCompatibility as its data and keeps the same
 * JSON keys as WpTask for the fields it has. Its id is built the same way as in WpTask, except
 * that only CustomerUserId feeds the customer part. A matching WpTask therefore yields the same id
 * only when its LvCustomerUserId is unset or equal.
 */
using System;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Tasks
{
    public class WpTaskBackwardCompatibility
        
    {
        /// <summary>
        /// All arguments are required; the id is computed last from the values just set, while
        /// TimestampScheduled and TaskData are still null.
        /// </summary>
        public WpTaskBackwardCompatibility(DateTime timestamp, string taskType, int? customerUserId)
        {
            Timestamp = timestamp;
            TaskType = taskType;
            CustomerUserId = customerUserId;
            Id = GenerateUniqueId();
        }

        public const string DeliveryTaskType = "delivery";

        [BsonId(false), JsonIgnore]
        public string Id { get; set; }

        [JsonProperty("customer_user_id")]
        public int? CustomerUserId { get; set; }
        
        [JsonProperty("user_id")]
        public int RepresentativeId { get; set; }

        [JsonProperty("type")]
        public string TaskType { get; set; }
        
        [JsonProperty("data")]
        public WpTaskDataBackwardCompatibility TaskData { get; set; }
        
        [JsonProperty("gps_coordinates")]
        public WpGpsCoordinates GpsCoordinates { get; set; }
        
        [JsonProperty("device_id")]
        public string DeviceId { get; set; }
        
        [JsonProperty("remark")]
        public string Remark { get; set; }
        
        [JsonProperty("timestamp_scheduled")]
        public DateTime? TimestampScheduled { get; set; }

        [JsonProperty("timestamp")]
        public DateTime? Timestamp { get; set; }

        public string GenerateUniqueId()
        {
            // Has no LvCustomerUserId fallback; a null customer gives an id that starts with an
            // underscore.
            var customerUserIdStr = CustomerUserId?.ToString() ?? String.Empty;

            if (TaskType == DeliveryTaskType)
            {
                return $"{customerUserIdStr}_{TaskType}_{TimestampScheduled.GetValueOrDefault().ToString("yyyy-MM-dd-HH-mm-ss")}_{TaskData?.OrderId ?? default}";
            }
            
            return $"{customerUserIdStr}_{TaskType}_{Timestamp.GetValueOrDefault().ToString("yyyy-MM-dd-HH-mm-ss")}";
        }
    }
}
