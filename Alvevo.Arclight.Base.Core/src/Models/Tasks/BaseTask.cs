/*
 * Models a visit task that is stored locally in LiteDB and converted to and from a server form.
 * BaseTask holds the fields every task kind shares: visitor, visitee, completion and schedule
 * times, and the journey-plan and upload flags. It maps them onto ITask and ILiteObject members
 * that serve as the key, display name and timestamp. GenerateUniqueId builds a composite id from
 * the runtime type name, the times and the visitee. Outward conversion goes through the virtual
 * ToWpTask and ToLvTask methods. Inward, the static FromWpTask switches on the server's TaskType
 * string and fills the matching subclass with the shared fields plus any type-specific payload
 * taken from TaskData.
 */
using System;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    /// <summary>
    /// Common base for local visit tasks, stored in LiteDB with Id as the key. Subclasses supply
    /// the server conversions.
    /// </summary>
    public class BaseTask : ITask, ILiteObject
    {
        /// <summary>
        /// BsonId(false) tells LiteDB not to generate ids, so whatever string is in Id at insert
        /// time becomes the document key; FromWpTask never sets it, so it is null on every task
        /// that method returns.
        /// </summary>
        [BsonId(false)]
        public string Id { get; set; }

        /// <summary>
        /// FromWpTask copies DeviceId only for check_in and check_out; every other kind it builds
        /// leaves this null.
        /// </summary>
        public string DeviceId { get; set; }

        public DateTime? CompletedAt { get; set; }

        /// <summary>
        /// Holds the server's task-kind string unchanged, so a ReturnTask built by FromWpTask may
        /// carry "return", "invoice" or "collect_payment" here.
        /// </summary>
        public string TaskType { get; set; }

        /// <summary>
        /// Also returned as OfflineableDisplayName; FromWpTask does not set it, so converted tasks
        /// have a null label and display name.
        /// </summary>
        public string TaskLabel { get; set; }

        public DateTime? ScheduledDate { get; set; }

        /// <summary>
        /// Becomes 0 when the server task has no customer user id, and that 0 then appears as the
        /// last part of GenerateUniqueId.
        /// </summary>
        public int VisiteeId { get; set; }

        public int VisitorId { get; set; }

        public bool IsPartOfJourneyPlan { get; set; }

        public bool IsUploaded { get; set; }

        /// <summary>
        /// FromWpTask sets only IsPartOfJourneyPlan; this id, JourneyPlanTaskId, VisiteeUser and
        /// JourneyPlan keep their defaults on converted tasks.
        /// </summary>
        public int JourneyPlanId { get; set; }

        public int JourneyPlanTaskId { get; set; }

        public WpUser VisiteeUser { get; set; }

        public LvJourneyPlan JourneyPlan { get; set; }

        /// <summary>
        /// Builds an id from type name, completion time, scheduled date and visitee. Example:
        /// CheckInTask_2024-01-02-10-00-00_0001-01-01-00-00-00_15 when there is no schedule. A null
        /// CompletedAt leaves an empty slot, and two tasks of the same type, time and visitee get
        /// the same id.
        /// </summary>
        public string GenerateUniqueId()
        {
            // Slot 2 formats a DateTime directly, but slot 1 receives an already formatted string,
            // because CompletedAt?.ToString yields null and string.Format writes null as nothing.
            // ScheduledDate is coalesced to DateTime.MinValue first, so that slot always prints,
            // as 0001-01-01-00-00-00.
            var rawDateTime = "{0}_{1}_{2:yyyy-MM-dd-HH-mm-ss}_{3}";
            // GetType().Name reads the runtime type, so a DeliveryTask held as BaseTask still gets
            // the DeliveryTask prefix. With no completion time, no schedule and visitee 0 the
            // result is DeliveryTask__0001-01-01-00-00-00_0.
            var generatedDateTimeString = string.Format(rawDateTime, GetType().Name, CompletedAt?.ToString("yyyy-MM-dd-HH-mm-ss"), ScheduledDate ?? default(DateTime), VisiteeId);

            return generatedDateTimeString;
        }

        /// <summary>
        /// The ILiteObject key is simply Id, so it stays null until Id is assigned.
        /// </summary>
        public object LiteDbId => Id;

        /// <summary>
        /// No extra LiteDB indexes.
        /// </summary>
        public LiteIndex[] GetIndexes()
        {
            return null;
        }

        public bool IsSubmissionFailed { get; set; }

        /// <summary>
        /// Read-only and follows TaskLabel, so changing the label changes the display name.
        /// </summary>
        public string OfflineableDisplayName => TaskLabel;

        /// <summary>
        /// Virtual so a subclass can compute its own details; the base stores whatever value is
        /// assigned.
        /// </summary>
        public virtual string OfflineableDisplayDetails { get; set; }
        /// <summary>
        /// The base class has no server form and returns null; subclasses override this.
        /// </summary>
        public virtual WpTask ToWpTask()
        {
            return null;
        }

        /// <summary>
        /// Returns null like ToWpTask, so converting a type without an override gives null and
        /// callers must check for it.
        /// </summary>
        public virtual LvTask ToLvTask()
        {
            return null;
        }

        public string SubmissionErrorMessage { get; set; }

        /// <summary>
        /// The completion time, or DateTime.MinValue before completion. Assigning a value has no
        /// effect.
        /// </summary>
        public DateTime OfflineableTimestamp
        {
            get => CompletedAt ?? default;

            set
            {

            }
        }

        public bool ShouldSuppressPopup { get; set; }

        /// <summary>
        /// Maps a server task to a local task by TaskType and returns null for any type not listed.
        /// Every result has ShouldSuppressPopup set, which marks it as having come from the cloud.
        /// </summary>
        public static BaseTask FromWpTask(WpTask wpTask)
        {
            // Matches exact, case-sensitive strings. A null TaskType falls to default and returns
            // null, while a null wpTask throws NullReferenceException here.
            switch (wpTask.TaskType)
            {
                case "check_in":
                    // Only check_in copies Remark; Location comes from GpsCoordinates.
                    var checkInTask = new CheckInTask
                    {
                        TaskType = wpTask.TaskType,
                        VisiteeId = wpTask.CustomerUserId ?? default,
                        VisitorId = wpTask.RepresentativeId,
                        CompletedAt = wpTask.Timestamp,
                        Location = wpTask.GpsCoordinates,
                        Remark = wpTask.Remark,
                        DeviceId = wpTask.DeviceId,
                        IsUploaded = wpTask.IsUploaded,
                        ScheduledDate = wpTask.TimestampScheduled,
                        IsPartOfJourneyPlan = wpTask.IsPartOfJourneyPlan,
                        ShouldSuppressPopup = true
                    };

                    return checkInTask;

                case "check_out":
                    // Copies Location and DeviceId like check_in but leaves Remark unset.
                    var checkOutTask = new CheckOutTask
                    {
                        TaskType = wpTask.TaskType,
                        VisiteeId = wpTask.CustomerUserId ?? default,
                        VisitorId = wpTask.RepresentativeId,
                        CompletedAt = wpTask.Timestamp,
                        Location = wpTask.GpsCoordinates,
                        DeviceId = wpTask.DeviceId,
                        IsUploaded = wpTask.IsUploaded,
                        ScheduledDate = wpTask.TimestampScheduled,
                        IsPartOfJourneyPlan = wpTask.IsPartOfJourneyPlan,
                        ShouldSuppressPopup = true
                    };

                    return checkOutTask;

                case "send_notes":
                    // NoteContent is null when the server task has no TaskData.
                    var noteTask = new NoteTask
                    {
                        TaskType = wpTask.TaskType,
                        VisiteeId = wpTask.CustomerUserId ?? default,
                        VisitorId = wpTask.RepresentativeId,
                        CompletedAt = wpTask.Timestamp,
                        NoteContent = wpTask.TaskData?.Notes,
                        IsUploaded = wpTask.IsUploaded,
                        ScheduledDate = wpTask.TimestampScheduled,
                        IsPartOfJourneyPlan = wpTask.IsPartOfJourneyPlan,
                        ShouldSuppressPopup = true
                    };

                    return noteTask;

                case "send_attachments":
                    var photoAttachmentTask = new PhotoAttachmentTask
                    {
                        TaskType = wpTask.TaskType,
                        VisiteeId = wpTask.CustomerUserId ?? default,
                        VisitorId = wpTask.RepresentativeId,
                        CompletedAt = wpTask.Timestamp,
                        Images = wpTask.TaskData?.Images,
                        IsUploaded = wpTask.IsUploaded,
                        ScheduledDate = wpTask.TimestampScheduled,
                        IsPartOfJourneyPlan = wpTask.IsPartOfJourneyPlan,
                        ShouldSuppressPopup = true
                    };

                    return photoAttachmentTask;

                case "report_stock_share_of_shelf":
                    // Image and Percentage each pass through two null-conditional steps, so both
                    // are null if TaskData or StockShareOfShelf is missing.
                    var reportForwardStockTask = new ReportForwardStockTask
                    {
                        TaskType = wpTask.TaskType,
                        VisiteeId = wpTask.CustomerUserId ?? default,
                        VisitorId = wpTask.RepresentativeId,
                        CompletedAt = wpTask.Timestamp,
                        Image = wpTask.TaskData?.StockShareOfShelf?.Image,
                        Percentage = wpTask.TaskData?.StockShareOfShelf?.Percentage,
                        IsUploaded = wpTask.IsUploaded,
                        ScheduledDate = wpTask.TimestampScheduled,
                        IsPartOfJourneyPlan = wpTask.IsPartOfJourneyPlan,
                        ShouldSuppressPopup = true
                    };

                    return reportForwardStockTask;

                case "report_stock_availability":
                    // Brands takes the StockAvailability list from TaskData, or null without
                    // TaskData.
                    var reportNndTask = new ReportNndTask
                    {
                        TaskType = wpTask.TaskType,
                        VisiteeId = wpTask.CustomerUserId ?? default,
                        VisitorId = wpTask.RepresentativeId,
                        CompletedAt = wpTask.Timestamp,
                        Brands = wpTask.TaskData?.StockAvailability,
                        IsUploaded = wpTask.IsUploaded,
                        ScheduledDate = wpTask.TimestampScheduled,
                        IsPartOfJourneyPlan = wpTask.IsPartOfJourneyPlan,
                        ShouldSuppressPopup = true
                    };

                    return reportNndTask;

                case "take_stock_count":
                    // StockCountEventId has two distinct empty cases. With TaskData null, the ?.
                    // short-circuits and the result is null. With TaskData present but no event
                    // id, GetValueOrDefault gives 0.
                    var stockCountTask = new StockCountTask
                    {
                        TaskType = wpTask.TaskType,
                        VisiteeId = wpTask.CustomerUserId ?? default,
                        VisitorId = wpTask.RepresentativeId,
                        CompletedAt = wpTask.Timestamp,
                        StockCountEventId = wpTask.TaskData?.StockCountEventId.GetValueOrDefault(),
                        IsUploaded = wpTask.IsUploaded,
                        ScheduledDate = wpTask.TimestampScheduled,
                        IsPartOfJourneyPlan = wpTask.IsPartOfJourneyPlan,
                        ShouldSuppressPopup = true
                    };

                    return stockCountTask;

                case "take_count_take_order":
                    // OrderId and StockCountEventId follow the same rule independently, so one can
                    // be 0 while the other holds a value, and both are null without TaskData.
                    var takeCountTakeOrderTask = new TakeCountTakeOrderTask
                    {
                        TaskType = wpTask.TaskType,
                        VisiteeId = wpTask.CustomerUserId ?? default,
                        VisitorId = wpTask.RepresentativeId,
                        CompletedAt = wpTask.Timestamp,
                        OrderId = wpTask.TaskData?.OrderId.GetValueOrDefault(),
                        StockCountEventId = wpTask.TaskData?.StockCountEventId.GetValueOrDefault(),
                        IsUploaded = wpTask.IsUploaded,
                        ScheduledDate = wpTask.TimestampScheduled,
                        IsPartOfJourneyPlan = wpTask.IsPartOfJourneyPlan,
                        ShouldSuppressPopup = true
                    };

                    return takeCountTakeOrderTask;

                case "delivery":
                    // TripId and TripTaskId come from the top level of the server task, not from
                    // TaskData, so they are filled even when TaskData is null.
                    var deliveryTask = new DeliveryTask
                    {
                        TaskType = wpTask.TaskType,
                        VisiteeId = wpTask.CustomerUserId ?? default,
                        VisitorId = wpTask.RepresentativeId,
                        CompletedAt = wpTask.Timestamp,
                        OrderId = wpTask.TaskData?.OrderId.GetValueOrDefault(),
                        TripId = wpTask.TripId,
                        TripTaskId = wpTask.TripTaskId,
                        IsUploaded = wpTask.IsUploaded,
                        ScheduledDate = wpTask.TimestampScheduled,
                        IsPartOfJourneyPlan = wpTask.IsPartOfJourneyPlan,
                        ShouldSuppressPopup = true
                    };

                    return deliveryTask;

                case "return":
                    // A return task carries only the shared fields; no TaskData payload is read.
                    var returnTask = new ReturnTask
                    {
                        TaskType = wpTask.TaskType,
                        VisiteeId = wpTask.CustomerUserId ?? default,
                        VisitorId = wpTask.RepresentativeId,
                        CompletedAt = wpTask.Timestamp,
                        IsUploaded = wpTask.IsUploaded,
                        ScheduledDate = wpTask.TimestampScheduled,
                        IsPartOfJourneyPlan = wpTask.IsPartOfJourneyPlan,
                        ShouldSuppressPopup = true
                    };

                    return returnTask;

                case "invoice":
                    // Invoice and collect-payment tasks are built as ReturnTask as well, keeping
                    // their own TaskType.
                    var invoiceTask = new ReturnTask
                    {
                        TaskType = wpTask.TaskType,
                        VisiteeId = wpTask.CustomerUserId ?? default,
                        VisitorId = wpTask.RepresentativeId,
                        CompletedAt = wpTask.Timestamp,
                        IsUploaded = wpTask.IsUploaded,
                        ScheduledDate = wpTask.TimestampScheduled,
                        IsPartOfJourneyPlan = wpTask.IsPartOfJourneyPlan,
                        ShouldSuppressPopup = true
                    };

                    return invoiceTask;

                case "collect_payment":
                    var collectPaymentTask = new ReturnTask
                    {
                        TaskType = wpTask.TaskType,
                        VisiteeId = wpTask.CustomerUserId ?? default,
                        VisitorId = wpTask.RepresentativeId,
                        CompletedAt = wpTask.Timestamp,
                        IsUploaded = wpTask.IsUploaded,
                        ScheduledDate = wpTask.TimestampScheduled,
                        IsPartOfJourneyPlan = wpTask.IsPartOfJourneyPlan,
                        ShouldSuppressPopup = true
                    };

                    return collectPaymentTask;


                default:
                    // Any string not listed, including a known name in different casing, yields
                    // null rather than a task, so callers must handle a null result.
                    return null;
            }
        }
    }
}
