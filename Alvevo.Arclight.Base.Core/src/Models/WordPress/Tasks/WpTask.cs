/*
 * Models a field task record (check-in, order, stock count, delivery and others) that is exchanged
 * as JSON and stored in LiteDB under a string id. The second constructor assigns timestamp, type
 * and customer before it calls GenerateUniqueId, because the id is built from those fields;
 * changing them later does not refresh Id. Fields marked JsonIgnore, such as IsUploaded, Id and
 * OfflineableId, are never sent in JSON. GetIndexes tells LiteDB which properties to index. As
 * IHistoryData, the class exposes a combo id, a creation time and a document type.
 */
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.Tasks
{
    public class WpTask : ILiteObject, IHistoryData
    {
        public WpTask()
        {
        }

        /// <summary>
        /// Creates a new task; customerUserId defaults to null, which leaves the customer part of
        /// the generated id empty.
        /// </summary>
        public WpTask(DateTime timestamp, string taskType, int? customerUserId = null)
        {
            Timestamp = timestamp;
            TaskType = taskType;
            CustomerUserId = customerUserId;
            // Runs after the assignments above because GenerateUniqueId reads them;
            // TimestampScheduled, LvCustomerUserId and TaskData are still unset here, so a
            // delivery built this way formats DateTime.MinValue and uses the default order id.
            Id = GenerateUniqueId();
        }

        public const string CheckInTaskType = "check_in";
        public const string CheckoutTaskType = "check_out";
        public const string TakeOrderTaskType = "take_order";
        public const string TakeCountTakeOrderTaskType = "take_count_take_order";
        public const string StockCountTaskType = "take_stock_count";
        public const string SendNotesTaskType = "send_notes";
        public const string SendAttachmentTaskType = "send_attachments";
        public const string ReportAbsenceTaskType = "report_absence";
        public const string TakeCountTaskType = "take_count";
        public const string SettingTaskType = "setting";
        public const string QuestionTaskType = "question";
        public const string PlanogramTaskType = "planogram";
        public const string PromoComplianceTaskType = "promo_compliance";
        public const string PriceCheckType = "price_check";
        public const string ShareOfShelfType = "share_of_shelf_advanced";
        public const string StockCountAdvancedType = "stock_count_advanced";
        public const string ReportStockAvailabilityTaskType = "report_stock_availability";
        public const string ReportStockShareOfShelfTaskType = "report_stock_share_of_shelf";
        public const string DeliveryTaskType = "delivery";
        public const string ReturnType = "return";
        internal const string SalesReturnTaskType = "sales_return";
        public const string InvoiceTaskType = "invoice";
        public const string CollectPaymentTaskType = "collect_payment";
        public const string VanSalesReportTaskType = "van_sales_report";
        public const string TransferRequestTaskType = "transfer_request";
        internal const string VanTransferRequestTaskType = "van_transfer_request";
        /// <summary>
        /// Unlike the other type constants, this value is the constant's own name,
        /// MinimumStockHoldingTaskType, not a snake_case string.
        /// </summary>
        internal const string MinimumStockHoldingTaskType = nameof(MinimumStockHoldingTaskType);
        public const string VanStockInTaskType = "van_stock_in_task_type";
        public const string VanStockOutTaskType = "van_stock_out";
        
        public const string ApprovalTaskType = "approval";

        /// <summary>
        /// Lists planogram, promo compliance, price check, share of shelf and advanced stock count;
        /// the first three are literals that equal their constants.
        /// </summary>
        public static readonly string[] AdvancedTaskTypes = { "planogram", "promo_compliance", "price_check", ShareOfShelfType, StockCountAdvancedType };

        [LocalAnnotation, JsonIgnore]
        public bool IsUploaded { get; set; }
        
        [LocalAnnotation, JsonIgnore]
        public bool IsFromCloud { get; set; }
        
        [JsonProperty("customer_user_id")]
        public int? CustomerUserId { get; set; }
        
        [JsonProperty("user_id")]
        public int RepresentativeId { get; set; }
        
        /// <summary>
        /// Kept apart from CustomerUserId (customer_user_id); GenerateUniqueId prefers this value
        /// when both are set.
        /// </summary>
        [JsonProperty("customer_id")]
        public int? LvCustomerUserId { get; set; }
        
        [JsonProperty("representative_id")]
        public int LvRepresentativeId { get; set; }
        
        [JsonProperty("type")]
        public string TaskType { get; set; }
        
        [JsonProperty("data")]
        public WpTaskData TaskData { get; set; }
        
        [JsonProperty("trip_id")]
        public int? TripId { get; set; }
        
        [JsonProperty("trip_task_id")]
        public int? TripTaskId { get; set; }
        
        [JsonProperty("gps_coordinates")]
        public WpGpsCoordinates GpsCoordinates { get; set; }
        
        [JsonProperty("device_id")]
        public string DeviceId { get; set; }
        
        [JsonProperty("remark")]
        public string Remark { get; set; }
        
        [JsonProperty("timestamp_scheduled")]
        public DateTime? TimestampScheduled { get; set; }

        /// <summary>
        /// True whenever a scheduled timestamp is present, whatever its value.
        /// </summary>
        [JsonIgnore]
        public bool IsPartOfJourneyPlan => TimestampScheduled != null;

        [JsonProperty("timestamp")]
        public DateTime? Timestamp { get; set; }

        [JsonProperty("journey_plan_id")]
        public int JourneyPlanId { get; set; }

        [JsonProperty("journey_plan_task_id")]
        public int JourneyPlanTaskId { get; set; }
        
        [LocalAnnotation, JsonIgnore]
        public string CartName { get; set; }

        [JsonIgnore]
        public bool HasRemark => !string.IsNullOrEmpty(Remark);

        /// <summary>
        /// LiteDB key with auto-id turned off, so it has to be assigned, normally by
        /// GenerateUniqueId.
        /// </summary>
        [BsonId(false), JsonIgnore]
        public string Id { get; set; }
        
        [JsonIgnore]
        public string OfflineableId { get; set; }

        [JsonIgnore]
        public object LiteDbId => Id;
        
        [JsonIgnore, BsonIgnore]
        public string HistoryComboId => $"WpTask_{Id}";

        /// <summary>
        /// A task without Timestamp reports DateTime.MinValue as its creation time.
        /// </summary>
        [JsonIgnore, BsonIgnore]
        public DateTime CreatedAt => Timestamp ?? DateTime.MinValue;

        [JsonIgnore, BsonIgnore]
        public DocumentTypeEnum DocumentType => DocumentTypeEnum.Task;

        /// <summary>
        /// Indexes both timestamps and OfflineableId by property name.
        /// </summary>
        public LiteIndex[] GetIndexes()
        {
            return new[]
            {
                new LiteIndex(nameof(Timestamp)),
                new LiteIndex(nameof(TimestampScheduled)),
                new LiteIndex(nameof(OfflineableId)),
            };
        }

        /// <summary>
        /// Builds customer_type_time; for example, customer 42 with type check_in gives
        /// 42_check_in_ followed by the timestamp formatted as yyyy-MM-dd-HH-mm-ss.
        /// </summary>
        public string GenerateUniqueId()
        {
            // LvCustomerUserId wins over CustomerUserId; when neither is set, the id starts with
            // an underscore.
            var customerUserIdStr = LvCustomerUserId?.ToString() ?? CustomerUserId?.ToString() ?? String.Empty;

            // Deliveries use the scheduled time plus the order id, so deliveries scheduled for the
            // same second but with different orders get different ids; a missing scheduled time
            // formats as DateTime.MinValue.
            if (TaskType == DeliveryTaskType)
            {
                return $"{customerUserIdStr}_{TaskType}_{TimestampScheduled.GetValueOrDefault().ToString("yyyy-MM-dd-HH-mm-ss")}_{TaskData?.OrderId ?? default}";
            }
            
            // Other types use the actual timestamp to the second, so two tasks of one type for one
            // customer within the same second get the same id.
            return $"{customerUserIdStr}_{TaskType}_{Timestamp.GetValueOrDefault().ToString("yyyy-MM-dd-HH-mm-ss")}";
        }
    }
}
