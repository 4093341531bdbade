/*
 * Declares the per-Supplier task contract: a queue of BaseTask entries waiting for cloud sync, a
 * local task-history store, and calls that post tasks to the cloud. Async FetchAndCache methods
 * sit beside synchronous Get and IsTask queries that take the same identifiers: supplier,
 * representative, customer user, an isUserToVisit flag and a time window. Many members come in
 * overload sets that differ only by task model (WpTask, a list of WpTask, or LvTask) or by whether
 * a journey-plan id pair narrows the query. A handful of settings-style queries take no Supplier
 * at all.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    public interface ITaskRepository
    {
        /// <summary>
        /// Retrieves the list of tasks pending to sync with the cloud.
        /// </summary>
        IList<BaseTask> GetPendingTasks(Supplier supplier);

        /// <summary>
        /// Inserts a task to pending tasks collection.
        /// </summary>
        void InsertPendingTask(Supplier supplier, BaseTask task);

        /// <summary>
        /// Inserts a list of tasks to pending tasks collection.
        /// </summary>
        void InsertPendingTasks(Supplier supplier, IEnumerable<BaseTask> tasks);

        /// <summary>
        /// Removes a task from the pending tasks collection.
        /// </summary>
        void RemovePendingTask(Supplier supplier, BaseTask task);

        /// <summary>
        /// Takes an error message as well as the same supplier and task pair that RemovePendingTask
        /// uses, so a queued entry can carry a failure reason.
        /// </summary>
        void MarkPendingTaskAsFailed(Supplier supplier, BaseTask task, string errorMessage);

        /// <summary>
        /// These five boolean and option queries take no Supplier, unlike most members, so nothing
        /// passed in scopes what they read.
        /// </summary>
        bool HasJourneyPlan();
        IList<string> GetCheckInRemarksOptions();
        bool IsCustomRemarkAllowed();
        bool IsEnableTasksNonscheduledCustomers();
        bool HasTaskToPerform();
        /// <summary>
        /// A null toTimestamp, the default, leaves the end of the window unset; canPerformTask is
        /// passed in by the caller.
        /// </summary>
        Task FetchAndCacheAllTaskHistoryAsync(Supplier supplier, int visitorId, DateTime date, bool canPerformTask, DateTime? toTimestamp = null);
        /// <summary>
        /// The parameter named dates is a single DateTime, and isUserToVisit defaults to false.
        /// </summary>
        Task FetchAndCacheTaskHistoryBasedOnCustomerAsync(Supplier supplier, int visitorId, int visiteeId, DateTime dates, bool isUserToVisit = false);
        /// <summary>
        /// Takes both the LvJourneyPlan object and a separate journeyPlanId, so callers must keep
        /// the two consistent.
        /// </summary>
        Task FetchAndCacheTaskHistoryBasedOnCustomerForLvJourneyPlanAsync(Supplier supplier, int visitorId, int visiteeId, DateTime date, bool isUserToVisit, LvJourneyPlan journeyPlan, int journeyPlanId);
        /// <summary>
        /// Unlike the other FetchAndCache history methods, this one also returns the task list.
        /// </summary>
        Task<IList<WpTask>> FetchAndCacheTaskHistoryAsync(Supplier supplier, int representativeId, int? customerUserId, bool isUserToVisit, DateTime fromTimestamp, DateTime? toTimestamp = null);
        IList<WpCloudSettingTasks> GetAvailableEnabledTask();
        /// <summary>
        /// The defaults are journeyPlanId 0 and date equal to DateTime.MinValue (default), with
        /// both flags false.
        /// </summary>
        IList<WpCloudSettingTasks> GetAvailableEnabledTaskForLvJourneyPlan(Supplier supplier, LvJourneyPlan lvJourneyPlan, int journeyPlanId = 0, DateTime date = default, bool isAdhoc = false, bool isForced = false);
        IList<WpCloudSettingTasks> GenerateAvailableEnabledTaskForTrip(LvTrip trip, int visiteeId);
        bool ShouldPerformTask(string taskType);
        /// <summary>
        /// Overload of the one-argument check that also takes the visitee, the concrete task and a
        /// product-check flag that defaults to false.
        /// </summary>
        bool ShouldPerformTask(string taskType, WpUser visiteeUser, ITask task, bool isProductCheckEnable = false);
        /// <summary>
        /// In this overload journeyPlanTaskId and tripId are optional nullable filters; the next
        /// overload makes journeyPlanId and journeyPlanTaskId required.
        /// </summary>
        IList<WpTask> GetTaskHistory(Supplier supplier, int representativeId, int? customerUserId, bool isUserToVisit, DateTime fromTimestamp, DateTime? toTimestamp = null, string taskType = null, int? journeyPlanTaskId = null, int? tripId = null);
        IList<WpTask> GetTaskHistory(Supplier supplier, int representativeId, int? customerUserId, bool isUserToVisit, int journeyPlanId, int journeyPlanTaskId, DateTime fromTimestamp, DateTime? toTimestamp = null, string taskType = null);
        /// <summary>
        /// Upsert and DeleteTask each come in the same three shapes: one WpTask, a list of WpTask,
        /// or one LvTask, always with representative and customer ids.
        /// </summary>
        void UpsertTaskToLocalDatabase(Supplier supplier, WpTask task, int representativeId, int customerUserId);
        void UpsertTaskToLocalDatabase(Supplier supplier, IList<WpTask> tasks, int representativeId, int customerUserId);
        void UpsertTaskToLocalDatabase(Supplier supplier, LvTask task, int representativeId, int customerUserId);
        /// <summary>
        /// The WpTask-style overloads take a representativeId, while the two LvTask overloads take
        /// only the supplier.
        /// </summary>
        Task PostTaskToCloudAsync(Supplier supplier, int representativeId, WpTask task);
        Task PostTaskToCloudAsync(Supplier supplier, int representativeId, WpTaskBackwardCompatibility task);
        Task PostTaskToCloudAsync(Supplier supplier, IList<LvTask> tasks);
        Task PostTaskToCloudAsync(Supplier supplier, LvTask task);
        /// <summary>
        /// The parameters named representativeId and customerUserId are WpUser objects rather than
        /// ints, and toTimestamp is required here, unlike in the history queries.
        /// </summary>
        IList<ITask> ConvertToConcreteTask(IList<WpCloudSettingTasks> availableTasks, Supplier supplier, WpUser representativeId, WpUser customerUserId, bool isUserToVisit, DateTime fromTimestamp, DateTime toTimestamp, LvJourneyPlan journeyPlan = null, LvTrip trip = null);
        /// <summary>
        /// Completion and pending-upload checks share the same two parameter shapes as
        /// GetTaskHistory: optional documentId and tripId, or a required journey-plan id pair.
        /// </summary>
        bool IsTaskCompleted(Supplier supplier, int representativeId, int customerUserId, bool isUserToVisit, DateTime fromTimestamp, string taskType, DateTime? toTimestamp = null, int? documentId = null, int? tripId = null);
        bool IsTaskCompleted(Supplier supplier, int representativeId, int customerUserId, bool isUserToVisit, int journeyPlanId, int journeyPlanTaskId, DateTime fromTimestamp, string taskType, DateTime? toTimestamp = null);
        bool IsTaskPendingUpload(Supplier supplier, int representativeId, int customerUserId, bool isUserToVisit, DateTime fromTimestamp, string taskType, DateTime? toTimestamp = null, int? documentId = null, int? tripId = null);
        bool IsTaskPendingUpload(Supplier supplier, int representativeId, int customerUserId, bool isUserToVisit, int journeyPlanId, int journeyPlanTaskId, DateTime fromTimestamp, string taskType, DateTime? toTimestamp = null);
        void DeleteTask(Supplier supplier, WpTask task, int representativeId, int customerUserId);
        void DeleteTask(Supplier supplier, IList<WpTask> tasks, int representativeId, int customerUserId);
        void DeleteTask(Supplier supplier, LvTask task, int representativeId, int customerUserId);
        Task FetchAndCacheRepresentativeAbsentListAsync(Supplier supplier, int representativeId);
        Task FetchAndCacheRepresentativeCheckInsAsync(Supplier supplier, int representativeId, DateTime fromTimestamp, DateTime? toTimestamp = null);
        Task<IList<WpTask>> FetchAndCacheRepresentativeIncompleteDeliveryTaskAsync(Supplier supplier, int representativeId, DateTime fromTimestamp, DateTime? toTimestamp = null);
        /// <summary>
        /// Returns a WpTask built from the task passed in.
        /// </summary>
        WpTask AnnotateAndCacheTripDeliveryTask(Supplier supplier, int representativeId, WpTask task);
        IList<WpTask> GetRepresentativeAbsentList(Supplier supplier, int representativeId);
        IList<WpTask> GetAllWpTasks(Supplier supplier, int representativeId);
        /// <summary>
        /// Looks up a stock-count task by its string offlineableId instead of a numeric id.
        /// </summary>
        WpTask GetStockCountOfflineTask(Supplier supplier, int representativeId, string offlineableId);
        IList<WpTask> GetAllWpTasksBasedOnCustomer(Supplier supplier, int representativeId, int customerUserId);
        IList<WpTask> GetRepresentativeCheckInList(Supplier supplier, int representativeId, int? customerUserId, bool queryByTimestampScheduled, DateTime fromTimestamp, DateTime? toTimestamp = null);
        IList<WpTask> GetRepresentativeIncompleteDeliveryTaskList(Supplier supplier, int representativeId, int? customerUserId, DateTime fromTimestamp, DateTime? toTimestamp = null);
        /// <summary>
        /// orderId and stockCountEventId are nullable, so either may be absent.
        /// </summary>
        void UpsertPendingTakeCountTakeOrderTask(ITask task, WpUser user, Supplier supplier, int? orderId, int? stockCountEventId, DateTime scheduledDate, bool isUserToVisit);
        /// <summary>
        /// toInsertPendingTask defaults to false.
        /// </summary>
        void UpsertPendingDocumentRelatedTask(ITask task, Supplier supplier, WpUser user, int? orderId, DateTime scheduledDate, bool isUserToVisit, bool toInsertPendingTask = false);
        /// <summary>
        /// Here stockCountEventId is an int, while InsertOfflineStockCountTaskToLocalDatabase takes
        /// it as a string.
        /// </summary>
        void UpsertPendingStockCountTaskAndUpdateToLocalDatabase(Supplier supplier, WpTask task, int representativeId, int customerUserId, int stockCountEventId);
        void InsertOfflineStockCountTaskToLocalDatabase(Supplier supplier, StockCountTask task, string stockCountEventId);
        /// <summary>
        /// Fetch and Get variants of the journey-plan mock data are both async and both accept
        /// isForced, which defaults to false.
        /// </summary>
        Task<LvJourneyPlanList> FetchJourneyPlanMockDataAsync(Supplier supplier, bool isForced = false);
        Task<LvJourneyPlanList> GetJourneyPlanMockDataAsync(Supplier supplier, bool isForced = false);
    }
}
