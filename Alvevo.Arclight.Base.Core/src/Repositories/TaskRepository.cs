/*
 * Keeps the device's record of visit tasks and syncs it with the cloud. Tasks waiting to be sent
 * sit in a "PendingTask" collection. Task history sits in one collection per representative id,
 * plus side collections for check-ins, absences and deliveries, and the supplier's subdomain keeps
 * each supplier's data apart. Fetch methods pull history through the fetch service, mark each
 * record uploaded and from-cloud, and write it locally; query methods then read these collections
 * to decide which tasks are done or still waiting to upload. The tasks a visit offers come from
 * cloud settings, a journey plan or a trip, and ConvertToConcreteTask turns that list into task
 * objects prefilled from history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks;
using Alvevo.Arclight.Base.Core.Models.Exceptions;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks.Exceptions;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.SharedLibrary.Services;
using Humanizer;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;
using LiteDB;
using Alvevo.Arclight.Base.Core.ExtensionMethods;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    /// <summary>
    /// Holds only injected services and no task data of its own, so two instances over the same
    /// services read and write the same collections.
    /// </summary>
    public class TaskRepository : ITaskRepository
    {
        /// <summary>
        /// Every call passes the supplier's subdomain first and a collection name second; the names
        /// used here are "PendingTask", the representative id as text, and that id with a
        /// "_check_in", "_report_absence" or "_delivery" suffix.
        /// </summary>
        private readonly IDatabaseService _database;

        private readonly ISettingsService _settings;

        private readonly IFetchService _fetch;

        private readonly IOrderRepository _orderRepository;

        private readonly IAppConfigurationService _appConfiguration;

        private readonly IUserRepository _userRepository;

        /// <summary>
        /// Supplies the current user, whose permissions filter invoice and return tasks and whose
        /// Id becomes the representative of locally built records, and the selected customer used
        /// when a visit is not scheduled.
        /// </summary>
        private readonly ISessionService _session;
        
        /// <summary>
        /// Used only by FetchJourneyPlanMockDataAsync to limit how often the mock journey plan list
        /// is fetched.
        /// </summary>
        private readonly ICooldownService _cooldown;

        private readonly IMemoryCacheService _memoryCache;

        private readonly IConnectivity _connectivity;

        public TaskRepository(IDatabaseService database, ISettingsService settings, IFetchService fetch, IOrderRepository orderRepository,IAppConfigurationService appConfiguration, IUserRepository userRepository, ISessionService session, ICooldownService cooldown, IMemoryCacheService memoryCache, IConnectivity connectivity)
        {
            _database = database;
            _settings = settings;
            _fetch = fetch;
            _orderRepository = orderRepository;
            _appConfiguration = appConfiguration;
            _userRepository = userRepository;
            _session = session;
            _cooldown = cooldown;
            _memoryCache = memoryCache;
            _connectivity = connectivity;
        }

        /// <summary>
        /// Normalizes each task (UTC times, regenerated Id) and writes the batch with one Upsert;
        /// unlike InsertPendingTask it does no duplicate lookup and sends no PendingTaskCreated
        /// message.
        /// </summary>
        public void InsertPendingTasks(Supplier supplier, IEnumerable<BaseTask> tasks)
        {
            var tasksToBeInserted = new List<BaseTask>();

            foreach (var task in tasks)
            {
                NormalizeTaskProperties(task);
                tasksToBeInserted.Add(task);
            }

            _database.Upsert(supplier.Subdomain, "PendingTask", tasksToBeInserted);
        }

        public void InsertPendingTask(Supplier supplier, BaseTask task)
        {
            NormalizeTaskProperties(task);

            // The lookup runs after normalizing so stored UTC times are compared with UTC values;
            // a task with the same type, completion time, visitee and, when set, scheduled date
            // counts as already queued and is not inserted again.
            var query = GetQueryBuilderForExactTask(task);

            var exists = _database.GetOne<BaseTask>(supplier.Subdomain, "PendingTask", query.ToQuery());

            if (null == exists)
            {
                _database.Insert(supplier.Subdomain, "PendingTask", task);
            }

            // The message goes out whether or not the insert happened, so listeners are told even
            // about a task that was already queued.
            MessagingCenter.Send<object, ITask>(this, "PendingTaskCreated", task);
        }

        public IList<BaseTask> GetPendingTasks(Supplier supplier)
        {
            return _database.GetAll<BaseTask>(supplier.Subdomain, "PendingTask");
        }

        /// <summary>
        /// Matches by the same exact-task query as InsertPendingTask, so the task must carry the
        /// type, completion time, visitee and scheduled date it was queued with; normalizing first
        /// lets a local CompletedAt still match the stored UTC one.
        /// </summary>
        public void RemovePendingTask(Supplier supplier, BaseTask task)
        {
            NormalizeTaskProperties(task);
            var query = GetQueryBuilderForExactTask(task);

            _database.Delete<BaseTask>(supplier.Subdomain, "PendingTask", query.ToQuery());
        }

        /// <summary>
        /// Records the failure on the stored copy, not on the task passed in; when no queued task
        /// matches the exact-task query nothing is written.
        /// </summary>
        public void MarkPendingTaskAsFailed(Supplier supplier, BaseTask task, string errorMessage)
        {
            NormalizeTaskProperties(task);

            var query = GetQueryBuilderForExactTask(task);

            var existingTask = _database.GetOne<BaseTask>(supplier.Subdomain, "PendingTask", query.ToQuery());

            if (null != existingTask)
            {
                existingTask.IsSubmissionFailed = true;
                existingTask.SubmissionErrorMessage = errorMessage;

                // The stored copy is normalized again, converting its times and regenerating its
                // Id, before it is written back.
                NormalizeTaskProperties(existingTask);

                _database.Upsert(supplier.Subdomain, "PendingTask", existingTask);
            }
        }

        /// <summary>
        /// Builds the equality query that picks out one queued task: TaskType, CompletedAt and
        /// VisiteeId always, ScheduledDate only when it has a value. Callers normalize first
        /// because the stored values are UTC.
        /// </summary>
        private static LiteDbQueryBuilder GetQueryBuilderForExactTask(BaseTask task)
        {
            var query = LiteDbQueryBuilder.NewQuery();

            query = query
                .Equals("TaskType", task.TaskType)
                .Equals("CompletedAt", task.CompletedAt)
                .Equals("VisiteeId", task.VisiteeId);

            // With a null ScheduledDate no condition is added, so the task also matches a stored
            // task with the same type, completion time and visitee whatever that task's
            // ScheduledDate is.
            if (task.ScheduledDate != null)
            {
                query = query
                    .Equals("ScheduledDate", task.ScheduledDate);
            }

            return query;
        }

        /// <summary>
        /// Each settings level is read through null-conditional steps, so a missing level yields
        /// false; any exception thrown while reading is printed and also yields false.
        /// </summary>
        public bool HasJourneyPlan()
        {
            try
            {
                return _settings?.CloudSettings?.SettingsJourneyPlan?.EnableJourneyPlan ?? false;
            }
            catch (Exception e)
            {
                PrintingService.PrintDebugInfo(e);

                return false;
            }
        }

       
        /// <summary>
        /// Requires settings, CloudSettings, SettingsJourneyPlan and CheckInRemarks to be non-null,
        /// since none is guarded. The options are copied into a new list, so a caller adding or
        /// removing entries leaves the settings' list unchanged.
        /// </summary>
        public IList<string> GetCheckInRemarksOptions()
        {
            var checkinRemarksOptions = new List<string>();

            checkinRemarksOptions.AddRange(_settings.CloudSettings.SettingsJourneyPlan.CheckInRemarks);

            return checkinRemarksOptions;
        }

        /// <summary>
        /// Reads the flag with no null guard on the settings chain, like GetCheckInRemarksOptions.
        /// </summary>
        public bool IsCustomRemarkAllowed()
        {
            return _settings.CloudSettings.SettingsJourneyPlan.EnableCheckinCustomRemark;
        }

        /// <summary>
        /// A missing settings level gives false.
        /// </summary>
        public bool IsEnableTasksNonscheduledCustomers()
        {
            return _settings?.CloudSettings?.Users?.EnableTasksNonscheduledCustomers ?? false;
        }

        /// <summary>
        /// Covers both the null and the empty list that GetAvailableEnabledTask can return.
        /// </summary>
        public bool HasTaskToPerform()
        {
            var availableTasks = GetAvailableEnabledTask();

            return availableTasks != null && availableTasks.Any();
        }

        /// <summary>
        /// Returns the tasks configured in cloud settings that are enabled for this app, ordered by
        /// DisplayOrder, minus invoice and return when the current user lacks the matching
        /// permission. A missing Users or AvailableTasks gives an empty list, while a configured
        /// but empty AvailableTasks gives null. Any exception, including one from the permission
        /// check, is printed and gives an empty list.
        /// </summary>
        public IList<WpCloudSettingTasks> GetAvailableEnabledTask()
        {
            try
            {
                var availableTasks = _settings?.CloudSettings?.Users?.AvailableTasks;

                if (availableTasks == null)
                {
                    return new List<WpCloudSettingTasks>();
                }

                // IsRep picks the Rep flag, any other app the Direct flag; GetValueOrDefault makes
                // a null flag count as disabled. For example, entries with DisplayOrder 3, 1, 2
                // where only 1 and 3 have Rep true give [1, 3] in the Rep app.
                var tasks = availableTasks.Any()
                    ? _appConfiguration.IsRep ? availableTasks
                                                    .Where(t => t.Enabled.Rep.GetValueOrDefault())
                                                    .OrderBy(t => t.DisplayOrder)
                                                    .ToList() : availableTasks
                                                                    .Where(t => t.Enabled.Direct.GetValueOrDefault())
                                                                    .OrderBy(t => t.DisplayOrder)
                                                                    .ToList()
                    : null;

                // Ensure the representative has enough quota to create invoice and credit note
                // If not, filter the task list to exclude them
                var representative = _session.CurrentUser;

                // A credit note is the task type "return"; each permission removes only its own
                // task type.
                var representativeCanCreateInvoices = representative.Can("create_invoices");
                var representativeCanCreateCreditNotes = representative.Can("create_credit_notes");

                // Removes only the first invoice entry and the first return entry found in the
                // filtered list.
                if (!tasks.IsNullOrEmpty())
                {
                    if (!representativeCanCreateInvoices || !representativeCanCreateCreditNotes)
                    {
                        WpCloudSettingTasks invoiceTask = tasks.FirstOrDefault(i => i.TaskType == "invoice");
                        WpCloudSettingTasks creditNoteTask = tasks.FirstOrDefault(i => i.TaskType == "return");

                        if (!representativeCanCreateInvoices && invoiceTask != null)
                        {
                            tasks.Remove(invoiceTask);
                        }

                        if (!representativeCanCreateCreditNotes && creditNoteTask != null)
                        {
                            tasks.Remove(creditNoteTask);
                        }
                    }
                }

                return tasks;
            }
            catch (Exception e)
            {
                PrintingService.PrintDebugInfo(e);

                return new List<WpCloudSettingTasks>();
            }
        }

        /// <summary>
        /// Builds the task list from a journey plan's own tasks instead of cloud settings. Each
        /// plan task becomes an entry with its Id, name and type, marked enabled for Rep and Drive,
        /// then filtered by app type and stripped of invoice and return as in
        /// GetAvailableEnabledTask. A null plan gives an empty list, and any exception is printed
        /// and gives an empty list.
        /// </summary>
        public IList<WpCloudSettingTasks> GetAvailableEnabledTaskForLvJourneyPlan(Supplier supplier, LvJourneyPlan lvJourneyPlan, int journeyPlanId = 0, DateTime date = default, bool isAdhoc = false, bool isForced = false)
        {
            try
            {
                // With a null plan this list is empty, so the loop below never reads
                // lvJourneyPlan.Id.
                var journeyPlanTasks = lvJourneyPlan?.JourneyPlanTask ?? new List<LvTaskFromJourneyPlan>();

                var availableTasks = _settings?.CloudSettings?.Users;

                var journeyPlanLvTaskFromJP = new List<WpCloudSettingTasks>();

                for (int i = 0; i < journeyPlanTasks.Count; i++)
                {
                    int index = i;
                    // DisplayOrder follows the plan's task order from 1, e.g. three plan tasks get
                    // 1, 2 and 3; a plan without an Id gives JourneyPlanId 0.
                    journeyPlanLvTaskFromJP.Add(new WpCloudSettingTasks
                    {
                        JourneyPlanId = lvJourneyPlan.Id ?? default,
                        JourneyPlanTaskId = journeyPlanTasks[i].Id,
                        TaskLabel = journeyPlanTasks[i].Name,
                        TaskType = journeyPlanTasks[i].Type, 
                        DisplayOrder = index + 1,
                        Enabled = new WpCloudAppToShow
                        {
                            Rep = true,
                            Drive = true
                        }
                    });
                }

                // Rep and Drive apps keep every entry, since both flags are set true above; any
                // other app type filters on Direct, which those entries do not set.
                var tasks = _appConfiguration.Type switch
                {
                    AppType.Rep => journeyPlanLvTaskFromJP
                                        .Where(t => t.Enabled.Rep.GetValueOrDefault())
                                        .OrderBy(t => t.DisplayOrder)
                                        .ToList(),

                    AppType.Drive => journeyPlanLvTaskFromJP
                                        .Where(t => t.Enabled.Drive.GetValueOrDefault())
                                        .OrderBy(t => t.DisplayOrder)
                                        .ToList(),

                    _ => journeyPlanLvTaskFromJP
                                        .Where(t => t.Enabled.Direct.GetValueOrDefault())
                                        .OrderBy(t => t.DisplayOrder)
                                        .ToList(),
                };

                // Ensure the representative has enough quota to create invoice and credit note
                // If not, filter the task list to exclude them
                var representative = _session.CurrentUser;

                var representativeCanCreateInvoices = representative.Can("create_invoices");
                var representativeCanCreateCreditNotes = representative.Can("create_credit_notes");

                // Same permission filter as in GetAvailableEnabledTask.
                if (!tasks.IsNullOrEmpty())
                {
                    if (!representativeCanCreateInvoices || !representativeCanCreateCreditNotes)
                    {
                        WpCloudSettingTasks invoiceTask = tasks.FirstOrDefault(i => i.TaskType == "invoice");
                        WpCloudSettingTasks creditNoteTask = tasks.FirstOrDefault(i => i.TaskType == "return");

                        if (!representativeCanCreateInvoices && invoiceTask != null)
                        {
                            tasks.Remove(invoiceTask);
                        }

                        if (!representativeCanCreateCreditNotes && creditNoteTask != null)
                        {
                            tasks.Remove(creditNoteTask);
                        }
                    }
                }

                return tasks;
            }
            catch (Exception e)
            {
                PrintingService.PrintDebugInfo(e);

                return new List<WpCloudSettingTasks>();
            }
        }

        /// <summary>
        /// Builds the task list for one visitee from a trip's tasks, keeping trip order. Each of
        /// the visitee's trip tasks becomes an entry labelled with its humanized type, except an
        /// invoice or return the current user may not create. Returns null when no entry is left.
        /// </summary>
        public IList<WpCloudSettingTasks> GenerateAvailableEnabledTaskForTrip(LvTrip trip, int visiteeId)
        {
            var representativeCanCreateInvoices = _session.CurrentUser.Can("create_invoices");
            var representativeCanCreateCreditNotes = _session.CurrentUser.Can("create_credit_notes");

            // Only this visitee's tasks are counted and walked, in trip order.
            var tasksOfCurrentUserToVisit = trip.Tasks.Where(task => task.LvCustomerUserId == visiteeId).ToList();
            // Counts all of this visitee's trip tasks, completed or not; the loop walks every one
            // of them.
            int countOfCompletedTasksOnCurrentUserToVisit = tasksOfCurrentUserToVisit.Count;

            var wpCloudSettingTasks = new List<WpCloudSettingTasks>();

            for (int i = 0; i < countOfCompletedTasksOnCurrentUserToVisit; i++)
            {
                if (representativeCanCreateInvoices == false && tasksOfCurrentUserToVisit[i].TaskType == "invoice")
                {
                    continue;
                }

                if (representativeCanCreateCreditNotes == false && tasksOfCurrentUserToVisit[i].TaskType == "return")
                {
                    continue;
                }

                // DisplayOrder is the position among the visitee's trip tasks plus one, counted
                // before skipping, so skipped entries leave gaps: invoice, check_in, return
                // without invoice permission gives check_in 2 and return 3. Humanize turns
                // "take_order" into "Take order".
                wpCloudSettingTasks.Add(new WpCloudSettingTasks
                {
                    TaskLabel = tasksOfCurrentUserToVisit[i].TaskType.Humanize(),
                    TaskType = tasksOfCurrentUserToVisit[i].TaskType,
                    DisplayOrder = i + 1,
                    Enabled = new WpCloudAppToShow
                    {
                        Rep = true,
                        Drive = true
                    }
                });
            }

            // Rep and Drive keep every entry, since both flags are set true; other app types
            // filter on Direct, which these entries do not set.
            if (wpCloudSettingTasks.Any())
            {
                switch (_appConfiguration.Type)
                {
                    case AppType.Rep:
                        return wpCloudSettingTasks.Where(t => t.Enabled.Rep == true).OrderBy(t => t.DisplayOrder).ToList();

                    case AppType.Drive:
                        return wpCloudSettingTasks.Where(t => t.Enabled.Drive == true).OrderBy(t => t.DisplayOrder).ToList();

                    default:
                        return wpCloudSettingTasks.Where(t => t.Enabled.Direct == true).OrderBy(t => t.DisplayOrder).ToList();
                }
            }
            // Null rather than an empty list when the visitee has no usable trip task, so callers
            // must check for null.
            return null;
        }

        /// <summary>
        /// Downloads task history for one day, or a given range, into the representative's
        /// collection. With a customer it asks for that customer's tasks, by scheduled time when
        /// isUserToVisit is true and by completion time otherwise; without one it asks for all the
        /// representative's tasks in the range. The journey plan version 2 switch goes to every
        /// fetch, and the filtered, annotated records are returned.
        /// </summary>
        public async Task<IList<WpTask>> FetchAndCacheTaskHistoryAsync(Supplier supplier, int representativeId, int? customerUserId, bool isUserToVisit, DateTime fromTimestamp, DateTime? toTimestamp = null)
        {
            bool isJourneyPlanVersion2Enable = _settings.CloudSettings.SettingsJourneyPlan.Version2;

            // A missing end defaults to one second before the same time next day, e.g. a start at
            // 00:00:00 ends at 23:59:59 that day; unlike GetTaskHistory, nothing here is converted
            // to UTC before the fetch.
            var toTimestampFirstValue = toTimestamp ?? GetToTimeStampFromGivenDateTime(fromTimestamp);
            toTimestamp = toTimestampFirstValue;

            IList<WpTask> fetchedData;

            if (customerUserId != null)
            {
                if (isUserToVisit)
                {
                    fetchedData = await _fetch.GetTaskHistoryBasedOnTimestampScheduledAndCustomerAsync(supplier, representativeId, customerUserId.GetValueOrDefault(), fromTimestamp, toTimestamp.GetValueOrDefault(), isJourneyPlanVersion2Enable);
                }
                else
                {
                    fetchedData = await _fetch.GetTaskHistoryBasedOnTimestampAndCustomerAsync(supplier, representativeId, customerUserId.GetValueOrDefault(), fromTimestamp, toTimestamp.GetValueOrDefault(), isJourneyPlanVersion2Enable);
                }

                // Drops deliveries that have no Timestamp; every other type is kept whether or not
                // it has one. Open deliveries are cached separately by
                // FetchAndCacheRepresentativeIncompleteDeliveryTaskAsync.
                fetchedData = fetchedData
                              .Where(i => i.TaskType != "delivery" || (i.TaskType == "delivery" && i.Timestamp.HasValue))
                              .ToList();

                // Annotation converts times to UTC, regenerates Ids, fills customer and
                // representative ids from the Lv fields when missing, and marks each record
                // uploaded and from-cloud, all before anything is written.
                AnnotateTaskItems(fetchedData);

                _database.Upsert(supplier.Subdomain, representativeId.ToString(), fetchedData);

                #region check take order

                // Take-order records get an extra pass: after the upsert, the local take_order
                // records of the same customer and window are read back and handed with the
                // fetched ones to ReplaceBulk on the same collection. Because the read follows the
                // upsert, it already includes the fetched records.
                var takeOrderWpTasks = fetchedData.Where(t => t.TaskType == "take_order");

                if (takeOrderWpTasks.Any())
                {
                    // GetTaskHistory converts the range to UTC and filters on the same time field
                    // the fetch used.
                    var currentData = GetTaskHistory(supplier, representativeId, customerUserId, isUserToVisit, fromTimestamp, toTimestamp, "take_order");
                    _database.ReplaceBulk(supplier.Subdomain, representativeId.ToString(), currentData, takeOrderWpTasks);
                }

                #endregion

                return fetchedData;
            }

            // Without a customer the fetch is by completion time only, isUserToVisit is not
            // consulted, and no take-order pass runs.
            fetchedData = await _fetch.GetTaskHistoryBasedOnTimestampAsync(supplier, representativeId, fromTimestamp, toTimestamp.GetValueOrDefault(), isJourneyPlanVersion2Enable);

            fetchedData = fetchedData
                          .Where(i => i.TaskType != "delivery" || (i.TaskType == "delivery" && i.Timestamp.HasValue))
                          .ToList();

            AnnotateTaskItems(fetchedData);

            _database.Upsert(supplier.Subdomain, representativeId.ToString(), fetchedData);

            return fetchedData;
        }

        /// <summary>
        /// Refreshes the history a visitor needs for a day and does nothing when
        /// GetAvailableEnabledTask gives no tasks. With a journey plan it fetches each scheduled
        /// user's tasks from that user's visit date, plus the day's unscheduled tasks when that
        /// setting and canPerformTask both hold. When canPerformTask holds it then fetches the
        /// day's unscheduled tasks again, this time passing toTimestamp. Fetches run one after
        /// another, and an exception from any of them ends the method there.
        /// </summary>
        public async Task FetchAndCacheAllTaskHistoryAsync(Supplier supplier, int visitorId, DateTime date, bool canPerformTask, DateTime? toTimestamp = null)
        {
            var availableTasks = GetAvailableEnabledTask();

            if (availableTasks == null || availableTasks.Any() == false)
            {
                return;
            }

            if (HasJourneyPlan())
            {
                var usersToVisit = _userRepository.GetUsersToVisit(supplier, date);

                foreach (var userToVisit in usersToVisit)
                {
                    await FetchAndCacheTaskHistoryAsync(supplier, visitorId, userToVisit.User.Id, true, userToVisit.Date);
                }

                if (IsEnableTasksNonscheduledCustomers() && canPerformTask)
                {
                    await FetchAndCacheTaskHistoryAsync(supplier, visitorId, null, false, date.Date);
                }
            }

            if (canPerformTask)
            {
                await FetchAndCacheTaskHistoryAsync(supplier, visitorId, null, false, date.Date, toTimestamp);
            }

        }

        /// <summary>
        /// Refreshes one customer's history for the whole day of date; it is skipped when no task
        /// is enabled in cloud settings.
        /// </summary>
        public async Task FetchAndCacheTaskHistoryBasedOnCustomerAsync(Supplier supplier, int visitorId, int visiteeId, DateTime date, bool isUserToVisit = false)
        {
            var availableTasks = GetAvailableEnabledTask();

            if (availableTasks == null || availableTasks.Any() == false)
            {
                return;
            }

            await FetchAndCacheTaskHistoryAsync(supplier, visitorId, visiteeId, isUserToVisit, date.Date);
        }

        /// <summary>
        /// Same as the customer refresh above, but the gate is the journey plan's own task list, so
        /// a plan with no tasks, or a null plan, fetches nothing.
        /// </summary>
        public async Task FetchAndCacheTaskHistoryBasedOnCustomerForLvJourneyPlanAsync(Supplier supplier, int visitorId, int visiteeId, DateTime date, bool isUserToVisit, LvJourneyPlan journeyPlan, int journeyPlanId)
        {
            var availableTasks = GetAvailableEnabledTaskForLvJourneyPlan(supplier, journeyPlan, journeyPlanId);

            if (availableTasks == null || availableTasks.Any() == false)
            {
                return;
            }

            await FetchAndCacheTaskHistoryAsync(supplier, visitorId, visiteeId, isUserToVisit, date.Date);
        }

        /// <summary>
        /// One day minus one second after the given time: 00:00:00 gives 23:59:59 the same day,
        /// 09:30:00 gives 09:29:59 the next day. The input's Kind is kept.
        /// </summary>
        private DateTime GetToTimeStampFromGivenDateTime(DateTime scheduledTime)
        {
            return scheduledTime.AddDays(1).AddSeconds(-1);
        }

        /// <summary>
        /// This function returns list of tasks sorted by newest -> oldest
        /// </summary>
        public IList<WpTask> GetTaskHistory(Supplier supplier, int representativeId, int? customerUserId, bool isUserToVisit, DateTime fromTimestamp, DateTime? toTimestamp = null, string taskType = null, int? journeyPlanTaskId = null, int? tripId = null)
        {
            // Reads history from the representative's collection, newest first. Filters: customer
            // when given, representative always, a time range on TimestampScheduled when
            // isUserToVisit is true and on Timestamp otherwise, and task type, journey plan task
            // and trip when given. Both ends go to UTC because stored times are UTC.
            LiteDbQueryBuilder queryBuilder = LiteDbQueryBuilder.NewQuery();

            if (customerUserId != null)
            {
                queryBuilder.Equals("CustomerUserId", customerUserId);
            }

            queryBuilder.Equals("RepresentativeId", representativeId);

            // The default end is computed from the start before either is converted, so it ends
            // the caller's day in the caller's time; a start with Unspecified Kind is treated as
            // local by ToUniversalTime.
            if (toTimestamp == null)
            {
                var toTimestampFirstValue = GetToTimeStampFromGivenDateTime(fromTimestamp);
                toTimestamp = toTimestampFirstValue.ToUniversalTime();
            }
            else
            {
                toTimestamp = toTimestamp.Value.ToUniversalTime();
            }

            fromTimestamp = fromTimestamp.ToUniversalTime();

            if (isUserToVisit)
            {
                queryBuilder.GreaterThanOrEqual("TimestampScheduled", fromTimestamp);
                queryBuilder.LessThanOrEqual("TimestampScheduled", toTimestamp);
            }
            else
            {
                queryBuilder.GreaterThanOrEqual("Timestamp", fromTimestamp);
                queryBuilder.LessThanOrEqual("Timestamp", toTimestamp);
            }

            if (!string.IsNullOrEmpty(taskType))
            {
                queryBuilder.Equals("TaskType", taskType);
            }

            if (journeyPlanTaskId != null)
            {
                queryBuilder.Equals("JourneyPlanTaskId", journeyPlanTaskId);
            }

            if(tripId != null)
            {
                queryBuilder.Equals("TripId", tripId);
            }

            var localHistories = _database.Get<WpTask>(supplier.Subdomain, representativeId.ToString(), queryBuilder.ToQuery());

            // Nullable ordering puts records without a Timestamp last, e.g. 10:00, none and 12:00
            // come out as 12:00, 10:00, none.
            return localHistories
                .OrderByDescending(r => r.Timestamp)
                .ToList();
        }

        /// <summary>
        /// Same query as the overload above, but it filters on journey plan ids instead of a trip.
        /// </summary>
        public IList<WpTask> GetTaskHistory(Supplier supplier, int representativeId, int? customerUserId, bool isUserToVisit, int journeyPlanId, int journeyPlanTaskId , DateTime fromTimestamp, DateTime? toTimestamp = null, string taskType = null)
        {
            LiteDbQueryBuilder queryBuilder = LiteDbQueryBuilder.NewQuery();

            if (customerUserId != null)
            {
                queryBuilder.Equals("CustomerUserId", customerUserId);
            }

            queryBuilder.Equals("RepresentativeId", representativeId);

            if (toTimestamp == null)
            {
                var toTimestampFirstValue = GetToTimeStampFromGivenDateTime(fromTimestamp);
                toTimestamp = toTimestampFirstValue.ToUniversalTime();
            }
            else
            {
                toTimestamp = toTimestamp.Value.ToUniversalTime();
            }

            fromTimestamp = fromTimestamp.ToUniversalTime();

            if (isUserToVisit)
            {
                queryBuilder.GreaterThanOrEqual("TimestampScheduled", fromTimestamp);
                queryBuilder.LessThanOrEqual("TimestampScheduled", toTimestamp);
            }
            else
            {
                queryBuilder.GreaterThanOrEqual("Timestamp", fromTimestamp);
                queryBuilder.LessThanOrEqual("Timestamp", toTimestamp);
            }

            if (!string.IsNullOrEmpty(taskType))
            {
                queryBuilder.Equals("TaskType", taskType);
            }

            // Both ids positive filter on both; a zero plan id with a positive task id filters on
            // the task only; any other pair, e.g. plan 5 with task 0, adds no journey plan
            // condition.
            if (journeyPlanId > 0 && journeyPlanTaskId > 0)
            {
                queryBuilder.Equals("JourneyPlanId", journeyPlanId);
                queryBuilder.Equals("JourneyPlanTaskId", journeyPlanTaskId);
            }
            else if (journeyPlanId == 0 && journeyPlanTaskId > 0)
            {
                queryBuilder.Equals("JourneyPlanTaskId", journeyPlanTaskId);
            }

            var localHistories = _database.Get<WpTask>(supplier.Subdomain, representativeId.ToString(), queryBuilder.ToQuery());

            return localHistories
                .OrderByDescending(r => r.Timestamp)
                .ToList();
        }

        /// <summary>
        /// This function returns list of all local tasks
        /// </summary>
        public IList<WpTask> GetAllWpTasks(Supplier supplier, int representativeId)
        {
            // No filter or ordering is applied here.
            var localHistories = _database.GetAll<WpTask>(supplier.Subdomain, representativeId.ToString());

            return localHistories;
        }

        public WpTask GetStockCountOfflineTask(Supplier supplier, int representativeId, string offlineableId)
        {
            // A null or empty offline id returns null without touching the database; otherwise the
            // result is whatever GetOne finds for that OfflineableId.
            if (offlineableId.IsNullOrEmpty())
            {
                return null;
            }

            var queryBuilder = LiteDbQueryBuilder.NewQuery();

            queryBuilder.Equals("OfflineableId", offlineableId);

            var localHistories = _database.GetOne<WpTask>(supplier.Subdomain, representativeId.ToString(), queryBuilder.ToQuery());

            return localHistories;
        }

        /// <summary>
        /// This function returns list of local tasks sorted by newest -> oldest for a participated customer
        /// </summary>
        public IList<WpTask> GetAllWpTasksBasedOnCustomer(Supplier supplier, int representativeId, int customerUserId)
        {
            // Takes every task of one customer in the representative's collection, of any type or
            // time, ordered newest first as in GetTaskHistory.
            var queryBuilder = LiteDbQueryBuilder.NewQuery();

            queryBuilder.Equals("CustomerUserId", customerUserId);

            var localHistories = _database.Get<WpTask>(supplier.Subdomain, representativeId.ToString(), queryBuilder.ToQuery());

            return localHistories
                .OrderByDescending(r => r.Timestamp)
                .ToList();
        }

        /// <summary>
        /// Converts the task's times to UTC and regenerates its Id in place, so the caller's object
        /// changes, then writes it to the representative's collection.
        /// </summary>
        public void UpsertTaskToLocalDatabase(Supplier supplier, WpTask task, int representativeId, int customerUserId)
        {
            NormalizeTaskProperties(task);

            _database.Upsert(supplier.Subdomain, representativeId.ToString(), task);

            //If it is Check-In, duplicate it inside additional database collection which will be used for rep management page.
            if (task.TaskType == "check_in")
            {
                // The copy goes into "<representativeId>_check_in", e.g. "42_check_in" for
                // representative 42, which GetRepresentativeCheckInList reads; it carries the same
                // Id as the main record.
                _database.Upsert(supplier.Subdomain, GetCheckInDatabaseKey(representativeId), task);
            }
        }

        /// <summary>
        /// List form of the overload above: each task in turn is normalized, written and, for a
        /// check-in, copied into the check-in collection.
        /// </summary>
        public void UpsertTaskToLocalDatabase(Supplier supplier, IList<WpTask> tasks, int representativeId, int customerUserId)
        {
            foreach (var task in tasks)
            {
                NormalizeTaskProperties(task);

                _database.Upsert(supplier.Subdomain, representativeId.ToString(), task);

                //If it is Check-In, duplicate it inside additional database collection which will be used for rep management page.
                if (task.TaskType == "check_in")
                {
                    _database.Upsert(supplier.Subdomain, GetCheckInDatabaseKey(representativeId), task);
                }
            }
        }

        /// <summary>
        /// LvTask records go only into the representative's collection; no check-in copy is made.
        /// </summary>
        public void UpsertTaskToLocalDatabase(Supplier supplier, LvTask task, int representativeId, int customerUserId)
        {
            NormalizeTaskProperties(task);

            _database.Upsert(supplier.Subdomain, representativeId.ToString(), task);
        }

        /// <summary>
        /// Times are converted before the Id is regenerated, so GenerateUniqueId sees the UTC
        /// values; a time already in UTC is left unchanged, so normalizing twice gives the same
        /// times.
        /// </summary>
        private void NormalizeTaskProperties(BaseTask task)
        {
            if (task.ScheduledDate.HasValue)
            {
                task.ScheduledDate = task.ScheduledDate.GetValueOrDefault().ToUniversalTime();
            }

            if (task.CompletedAt.HasValue)
            {
                task.CompletedAt = task.CompletedAt.GetValueOrDefault().ToUniversalTime();
            }

            task.Id = task.GenerateUniqueId();
        }

        /// <summary>
        /// Same steps for history records, on TimestampScheduled and Timestamp.
        /// </summary>
        private void NormalizeTaskProperties(WpTask task)
        {
            if (task.TimestampScheduled.HasValue)
            {
                task.TimestampScheduled = task.TimestampScheduled.GetValueOrDefault().ToUniversalTime();
            }

            if (task.Timestamp.HasValue)
            {
                task.Timestamp = task.Timestamp.GetValueOrDefault().ToUniversalTime();
            }

            task.Id = task.GenerateUniqueId();
        }

        /// <summary>
        /// Same steps for LvTask records.
        /// </summary>
        private void NormalizeTaskProperties(LvTask task)
        {
            if (task.TimestampScheduled.HasValue)
            {
                task.TimestampScheduled = task.TimestampScheduled.GetValueOrDefault().ToUniversalTime();
            }

            if (task.Timestamp.HasValue)
            {
                task.Timestamp = task.Timestamp.GetValueOrDefault().ToUniversalTime();
            }

            task.Id = task.GenerateUniqueId();
        }

        /// <summary>
        /// Sends one task to the cloud. A null reply becomes an InvalidOperationException, which
        /// this method does not catch. A WpException is mapped by its action code through
        /// TimeManagementExceptionFactory: a DoubleCheckInException is swallowed, so the post
        /// counts as done, and any other mapped exception is thrown in place of the WpException.
        /// </summary>
        public async Task PostTaskToCloudAsync(Supplier supplier, int representativeId, WpTask task)
        {
            try
            {
                // Ensure timestamp is UTC
                // We need to ensure that timestamp is UTC or otherwise the cloud would interpret it incorrectly.
                if (task.TimestampScheduled.HasValue)
                {
                    task.TimestampScheduled = task.TimestampScheduled.GetValueOrDefault().ToUniversalTime();
                }

                if (task.Timestamp.HasValue)
                {
                    task.Timestamp = task.Timestamp.GetValueOrDefault().ToUniversalTime();
                }

                // The UTC conversion above changes the caller's task, so its times stay in UTC
                // after the call.
                var result = await _fetch.PostTaskAsync(supplier, representativeId, task);

                if (result == null)
                {
                    throw new InvalidOperationException("Cloud returned null response.");
                }
            }
            catch (WpException e)
            {
                // To be consistent with the previous logic, if server fails to detect duplicate task, then still accept.
                var mappedException = TimeManagementExceptionFactory.Construct(e.GetActionInvalidCode());
                // Holds the mapped exception types accepted as success; the test is on the exact
                // type, so a subclass of a listed type is still thrown.
                var exceptionList = new List<Type>() { typeof(DoubleCheckInException) };

                if (exceptionList.Contains(mappedException.GetType()))
                {
                    return;
                }

                throw mappedException;
            }
        }

        /// <summary>
        /// Same flow for the backward-compatible record shape, posted with the representative id.
        /// </summary>
        public async Task PostTaskToCloudAsync(Supplier supplier, int representativeId, WpTaskBackwardCompatibility task)
        {
            try
            {
                // Ensure timestamp is UTC
                // We need to ensure that timestamp is UTC or otherwise the cloud would interpret it incorrectly.
                if (task.TimestampScheduled.HasValue)
                {
                    task.TimestampScheduled = task.TimestampScheduled.GetValueOrDefault().ToUniversalTime();
                }

                if (task.Timestamp.HasValue)
                {
                    task.Timestamp = task.Timestamp.GetValueOrDefault().ToUniversalTime();
                }

                var result = await _fetch.PostTaskAsync(supplier, representativeId, task);

                if (result == null)
                {
                    throw new InvalidOperationException("Cloud returned null response.");
                }
            }
            catch (WpException e)
            {
                // To be consistent with the previous logic, if server fails to detect duplicate task, then still accept.
                var mappedException = TimeManagementExceptionFactory.Construct(e.GetActionInvalidCode());
                var exceptionList = new List<Type>() { typeof(DoubleCheckInException) };

                if (exceptionList.Contains(mappedException.GetType()))
                {
                    return;
                }

                throw mappedException;
            }
        }

        /// <summary>
        /// Posts one task at a time in list order; the first exception stops the loop, so later
        /// tasks are not sent while earlier ones stay sent.
        /// </summary>
        public async Task PostTaskToCloudAsync(Supplier supplier, IList<LvTask> tasks)
        {
            foreach (var task in tasks)
            {
                await PostTaskToCloudAsync(supplier, task);
            }
        }

        /// <summary>
        /// Same flow as the WpTask overload, but the fetch call takes no representative id.
        /// </summary>
        public async Task PostTaskToCloudAsync(Supplier supplier, LvTask task)
        {
            try
            {
                // Ensure timestamp is UTC
                // We need to ensure that timestamp is UTC or otherwise the cloud would interpret it incorrectly.
                if (task.TimestampScheduled.HasValue)
                {
                    task.TimestampScheduled = task.TimestampScheduled.GetValueOrDefault().ToUniversalTime();
                }

                if (task.Timestamp.HasValue)
                {
                    task.Timestamp = task.Timestamp.GetValueOrDefault().ToUniversalTime();
                }

                var result = await _fetch.PostTaskAsync(supplier, task);

                if (result == null)
                {
                    throw new InvalidOperationException("Cloud returned null response.");
                }
            }
            catch (WpException e)
            {
                // To be consistent with the previous logic, if server fails to detect duplicate task, then still accept.
                var mappedException = TimeManagementExceptionFactory.Construct(e.GetActionInvalidCode());
                var exceptionList = new List<Type>() { typeof(DoubleCheckInException) };

                if (exceptionList.Contains(mappedException.GetType()))
                {
                    return;
                }

                throw mappedException;
            }
        }

        /// <summary>
        /// True when the type is among the tasks GetAvailableEnabledTask returns; a null list gives
        /// false.
        /// </summary>
        public bool ShouldPerformTask(string taskType)
        {
            return GetAvailableEnabledTask()?.Any(t => t.TaskType == taskType) ?? false;
        }

        /// <summary>
        /// Decides whether a journey plan task applies to this visitee. A type not found in
        /// WpTask.AdvancedTaskTypes is always allowed. For the rest, the rule comes from the plan
        /// task matching both type and JourneyPlanTaskId, and a missing plan, plan task or rule
        /// gives false. Otherwise the answer is true as soon as any customer entry of any rule
        /// matches the visitee through IsCustomerDetailsValid.
        /// </summary>
        public bool ShouldPerformTask(string taskType, WpUser visiteeUser, ITask task, bool isProductCheckEnable = false)
        {
            var checkTask = WpTask.AdvancedTaskTypes.Any(i => i.Contains(taskType));

            if (!checkTask)
            {
                return true;
            }

            var lvJourneyPlan = task.JourneyPlan;

            // The type test is a substring test on the plan task's type string, so the id match is
            // what picks out the exact plan task.
            var lvTaskRule = lvJourneyPlan?.JourneyPlanTask.FirstOrDefault(i => i.Type.Contains(task.TaskType) && i.Id == task.JourneyPlanTaskId)?.TaskRule;

            if(lvTaskRule == null)
            {
                return false;
            }

            foreach (var rule in lvTaskRule.Rules)
            {
                // With product checks on, a rule counts only if at least one of its customer
                // entries has enabled Data; in that mode a rule with null Customers is skipped
                // too.
                if(isProductCheckEnable && (rule.Customers?.Any(i => i.Data != null && i.Data.IsEnable) ?? false) == false)
                {
                    continue;
                }

                foreach (var customer in rule.Customers)
                {
                    if(IsCustomerDetailsValid(customer, visiteeUser))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when any customer entry of any rule in the given rule matches the visitee.
        /// </summary>
        public bool ShouldPerformTask(string taskType, WpUser visiteeUser, LvTaskRule taskRule)
        {
            foreach (var rule in taskRule.Rules)
            {
                foreach (var customer in rule.Customers)
                {
                    if (IsCustomerDetailsValid(customer, visiteeUser))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Turns the enabled task list into task objects for one visit, in list order, prefilling
        /// those whose type has saved data. History comes from the local collection for the window
        /// or, with a trip, from the trip's tasks for this customer. Unhandled types, and
        /// deliveries with neither saved data nor an open delivery, are left out. A take-order with
        /// a saved order id is also recorded through the order repository.
        /// </summary>
        public IList<ITask> ConvertToConcreteTask(IList<WpCloudSettingTasks> availableTasks, Supplier supplier, WpUser representative, WpUser customerUser, bool isUserToVisit, DateTime fromTimestamp, DateTime toTimestamp, LvJourneyPlan journeyPlan = null, LvTrip trip = null)
        {
            var representativeId = representative.Id;
            var customerUserId = customerUser.Id;

            var tasks = new List<ITask>();

            IEnumerable<WpTask> taskHistory;

            taskHistory = trip == null ? GetTaskHistory(supplier, representativeId, customerUserId, isUserToVisit, fromTimestamp, toTimestamp) : trip.Tasks.Where(task => task.LvCustomerUserId == customerUserId);

            // In a scheduled visit the customer passed in is the visitee; otherwise it is the
            // session's selected customer.
            var visiteeUser = isUserToVisit ? customerUser : _session.SelectedCustomer;

            var journeyPlanTask = journeyPlan?.JourneyPlanTask ?? new List<LvTaskFromJourneyPlan>();

            var journeyPlans = new List<LvJourneyPlan>();

            // Holds exactly one entry, which is null when no plan was passed; the null check
            // before setting JourneyPlan relies on that.
            journeyPlans.Add(journeyPlan);

            int counter = 0;

            foreach (var task in availableTasks)
            {
                BaseTask taskObject;
                WpTask saveTask;

                // With a trip, deliveries pair by position: the nth delivery entry takes the nth
                // delivery trip task, so two delivery entries read trip deliveries 0 and 1, and
                // the trip must hold at least as many deliveries as entries. Other types take
                // their newest record that has a Timestamp.
                if (trip != null && task.TaskType == "delivery")
                {
                    saveTask = taskHistory.Where(t => t.TaskType == task.TaskType).ToArray()[counter];
                }
                else
                {
                    saveTask = taskHistory.Where(t => t.TaskType == task.TaskType && t.Timestamp != null).OrderByDescending(t => t.Timestamp).FirstOrDefault();
                }

                if (trip != null && task.TaskType == "delivery")
                {
                    counter++;
                }

                WpTaskData taskData = saveTask?.TaskData;

                var ruleId = journeyPlanTask.FirstOrDefault(i => i.Id == task.JourneyPlanTaskId)?.TaskRuleId ?? default;

                // For a delivery with no saved record only, the first open delivery for this
                // customer and window in the delivery collection supplies the order id and
                // scheduled date.
                var potentialTaskInfoForDelivery = (task.TaskType == "delivery") && (saveTask == null)
                                                        ? GetRepresentativeIncompleteDeliveryTaskList(supplier, representativeId, customerUserId, fromTimestamp, toTimestamp).FirstOrDefault()
                                                        : null;

                switch (task.TaskType)
                {
                    case "check_in":
                        taskObject = saveTask == null
                            ? new CheckInTask()
                            : new CheckInTask
                            {
                                DeviceId = saveTask?.DeviceId,
                                Location = saveTask?.GpsCoordinates,
                                Remark = saveTask?.Remark
                            };
                        break;
                    case "check_out":
                        taskObject = saveTask == null
                          ? new CheckOutTask()
                          : new CheckOutTask
                          {
                              DeviceId = saveTask?.DeviceId,
                              Location = saveTask?.GpsCoordinates
                          };
                        break;
                    case "report_stock_availability":
                        // The prefilled branches read taskData without a null check, so a saved
                        // record of these types must carry TaskData.
                        taskObject = saveTask == null
                            ? new ReportNndTask()
                            : new ReportNndTask
                            {
                                Brands = taskData.StockAvailability
                            };
                        break;
                    case "report_stock_share_of_shelf":
                        taskObject = saveTask == null
                            ? new ReportForwardStockTask()
                            : new ReportForwardStockTask
                            {
                                Image = taskData.StockShareOfShelf.Image,
                                Percentage = taskData.StockShareOfShelf.Percentage
                            };
                        break;
                    case "send_attachments":
                        taskObject = saveTask == null
                            ? new PhotoAttachmentTask()
                            : new PhotoAttachmentTask
                            {
                                Images = taskData.Images,
                            };
                        break;
                    case "send_notes":
                        taskObject = saveTask == null
                            ? new NoteTask()
                            : new NoteTask
                            {
                                NoteContent = taskData.Notes
                            };
                        break;
                    case "take_stock_count":
                        // Stock count, order, return, invoice and payment tasks are always built
                        // empty, whatever history exists.
                        taskObject = new StockCountTask();
                        break;
                    case "take_order":
                        taskObject = new TakeOrderTask();
                        break;
                    case "take_count_take_order":
                        taskObject = new TakeCountTakeOrderTask();
                        break;
                    case "delivery":
                        // A saved delivery takes its order id from the saved data; without one,
                        // the open delivery found above supplies order id and scheduled date; with
                        // neither, the delivery is left out. IsFromJpV2Trip is true exactly when a
                        // trip was passed.
                        taskObject = saveTask == null ?
                            (potentialTaskInfoForDelivery == null ?
                            null :
                            new DeliveryTask
                            {
                                TripId = trip?.Id,
                                OrderId = potentialTaskInfoForDelivery.TaskData?.OrderId.Value,
                                ScheduledDate = potentialTaskInfoForDelivery.TimestampScheduled,
                                IsFromJpV2Trip = trip != null
                            }) : new DeliveryTask
                            {
                                TripId = trip?.Id,
                                OrderId = taskData.GetDocumentId,
                                IsFromJpV2Trip = trip != null
                            };
                        break;
                    case "return":
                        taskObject = new ReturnTask();
                        break;
                    case "invoice":
                        taskObject = new InvoiceTask();
                        break;
                    case "collect_payment":
                        taskObject = new CollectPaymentTask();
                        break;
                    case "planogram":
                        // Planogram and promo compliance get the plan list, the visitee and the
                        // rule id of the matching plan task, which is 0 when no plan task matches.
                        taskObject = new PlanogramTask()
                        {
                            JourneyPlans = journeyPlans,
                            SelectedCustomer = visiteeUser,
                            TaskRuleId = ruleId
                        };
                        break;

                    case "promo_compliance":
                        taskObject = new PromoComplianceTask()
                        {
                            JourneyPlans = journeyPlans,
                            SelectedCustomer = visiteeUser,
                            TaskRuleId = ruleId
                        };
                        break;

                    case "question":

                        // This reads the null-guarded journeyPlanTask, so a question or
                        // product-check task can be built without a journeyPlan.
                        taskObject = journeyPlanTask.IsNullOrEmpty() ? new QuestionTask() : new QuestionTask
                        {
                            Questions = GetTaskQuestions(journeyPlanTask, visiteeUser, "question", task.JourneyPlanTaskId),
                            TaskRuleId = ruleId
                        };
                        break;
                    case "share_of_shelf_advanced":
                        taskObject = journeyPlanTask.IsNullOrEmpty() ? new ShareOfShelfTask() : new ShareOfShelfTask
                        {
                            ProductCheckItemViewModels = GetProductCheckItemViewModel(journeyPlanTask, visiteeUser, "share_of_shelf_advanced", task.JourneyPlanTaskId),
                            TaskRuleId = ruleId
                        };
                        break;
                    case "stock_count_advanced":
                        taskObject = journeyPlanTask.IsNullOrEmpty() ? new StockCountAdvancedTask() : new StockCountAdvancedTask
                        {
                            ProductCheckItemViewModels = GetProductCheckItemViewModel(journeyPlanTask, visiteeUser, "stock_count_advanced", task.JourneyPlanTaskId),
                            TaskRuleId = ruleId
                        };
                        break;
                    case "price_check":
                        taskObject = journeyPlanTask.IsNullOrEmpty() ? new CompetitorPricingTask() : new CompetitorPricingTask
                        {
                            ProductCheckItemViewModels = GetProductCheckItemViewModel(journeyPlanTask, visiteeUser, "price_check", task.JourneyPlanTaskId),
                            TaskRuleId = ruleId
                        };
                        break;
                    default:
                        taskObject = null;
                        break;
                }

                if (taskObject != null)
                {
                    // IsPartOfJourneyPlan mirrors isUserToVisit, and the label, type and plan ids
                    // come from the list entry, not from history.
                    taskObject.IsPartOfJourneyPlan = isUserToVisit;
                    taskObject.TaskType = task.TaskType;
                    taskObject.TaskLabel = task.TaskLabel;
                    taskObject.JourneyPlanId = task.JourneyPlanId;
                    taskObject.JourneyPlanTaskId = task.JourneyPlanTaskId;
                    taskObject.VisiteeUser = visiteeUser;
                    // With a plan, the task gets it when its JourneyPlanListId equals the entry's
                    // JourneyPlanId and an empty LvJourneyPlan otherwise; without a plan
                    // JourneyPlan is not set.
                    if (journeyPlans.Any() && (journeyPlans.First() != null))
                    {
                        taskObject.JourneyPlan = journeyPlans?.FirstOrDefault(i => i.JourneyPlanListId == task.JourneyPlanId) ?? new LvJourneyPlan();
                    }

                    tasks.Add(taskObject);

                    // The TakenOrder is built from the window end, the customer and the saved
                    // order id.
                    if (taskObject.TaskType == "take_order" && taskData != null)
                    {
                        if (taskData.OrderId != null)
                        {
                            var order = new TakenOrder(toTimestamp, customerUserId, taskData.OrderId.GetValueOrDefault());

                            _orderRepository.Upsert(supplier, order);
                        }
                    }
                }
            }
            return tasks;
        }

        /// <summary>
        /// Return true if a task has been completed for a given visitor id and visitee id
        /// </summary>
        public bool IsTaskCompleted(Supplier supplier, int representativeId, int customerUserId, bool isUserToVisit, DateTime fromTimestamp, string taskType, DateTime? toTimestamp = null, int? documentId = null, int? tripId = null)
        {
            // Completed means at least one matching record exists and either all are uploaded or
            // at least one came from the cloud. Example: two matches, one uploaded and one not,
            // neither from cloud, gives false.
            var wpTasks = GetTaskHistory(supplier, representativeId, customerUserId, isUserToVisit, fromTimestamp, toTimestamp, taskType, tripId: tripId);

            // With a document id only records whose TaskData.OrderId equals it count, so each
            // take-order of a customer is judged on its own; every record must then carry
            // TaskData.
            if (documentId != null)
            {
                // Use this for order specific task validation flow - Solve the problem of multiple takeOrder on one customer
                
                wpTasks = wpTasks.Where(x => x.TaskData.OrderId == documentId).ToList();
            }

            //Ensure the saved tasks matches below criteria - if not, it could mean that the forced logout issue has occurred
            //1. Those completed tasks are already uploaded - it means the cloud has them.
            //2. Those tasks are "from cloud". They are directly downloaded as part of the journey plan. So they don't need to be uploaded.
            //3. Have a strong assumption all task will got at least one data (from local db / server) and all data need to be uploaded        
            if (!wpTasks.IsNullOrEmpty())
            {
                if (wpTasks.All(t => t.IsUploaded) || wpTasks.Any(t => t.IsFromCloud))
                {
                    return documentId == null || wpTasks.Any(x => x.TaskData.OrderId == documentId);
                }
            }

            return false;
        }

        /// <summary>
        /// Journey plan form of the check above; the ids filter as in the matching GetTaskHistory
        /// overload.
        /// </summary>
        public bool IsTaskCompleted(Supplier supplier, int representativeId, int customerUserId, bool isUserToVisit, int journeyPlanId, int journeyPlanTaskId, DateTime fromTimestamp, string taskType, DateTime? toTimestamp = null)
        {
            var wpTasks = GetTaskHistory(supplier, representativeId, customerUserId, isUserToVisit, journeyPlanId, journeyPlanTaskId, fromTimestamp, toTimestamp, taskType);

            //Ensure the saved tasks matches below criteria - if not, it could mean that the forced logout issue has occurred
            //1. Those completed tasks are already uploaded - it means the cloud has them.
            //2. Those tasks are "from cloud". They are directly downloaded as part of the journey plan. So they don't need to be uploaded.
            //3. Have a strong assumption all task will got at least one data (from local db / server) and all data need to be uploaded        
            if (!wpTasks.IsNullOrEmpty())
            {
                if (wpTasks.All(t => t.IsUploaded) || wpTasks.Any(t => t.IsFromCloud))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Return true if a task for a given visitor id and visitee id is pending upload
        /// </summary>
        public bool IsTaskPendingUpload(Supplier supplier, int representativeId, int customerUserId, bool isUserToVisit, DateTime fromTimestamp, string taskType, DateTime? toTimestamp = null, int? documentId = null, int? tripId = null)
        {
            // Pending means at least one matching record is not uploaded: one uploaded and one not
            // gives true here while IsTaskCompleted gives false for the same records. With a
            // document id only records with that order id count.
            var wpTasks = GetTaskHistory(supplier, representativeId, customerUserId, isUserToVisit, fromTimestamp, toTimestamp, taskType, tripId: tripId);

            if (documentId != null)
            {
                // Use this for order specific task validation flow - Solve the problem of multiple takeOrder on one customer

                wpTasks = wpTasks.Where(x => x.TaskData.OrderId == documentId).ToList();
            }

            if (wpTasks != null)
            {
                //Task is pending upload if there is at least one task that has not been upload
                if (wpTasks.Any(t => t.IsUploaded == false))
                {
                    return documentId == null || wpTasks.Any(x => x.TaskData.OrderId == documentId);
                }
            }

            return false;
        }

        /// <summary>
        /// Journey plan form of the pending check, without a document filter.
        /// </summary>
        public bool IsTaskPendingUpload(Supplier supplier, int representativeId, int customerUserId, bool isUserToVisit, int journeyPlanId, int journeyPlanTaskId, DateTime fromTimestamp, string taskType, DateTime? toTimestamp = null)
        {
            var wpTasks = GetTaskHistory(supplier, representativeId, customerUserId, isUserToVisit, journeyPlanId, journeyPlanTaskId, fromTimestamp, toTimestamp, taskType);

            if (wpTasks != null)
            {
                //Task is pending upload if there is at least one task that has not been upload
                return wpTasks.Any(t => t.IsUploaded == false);
            }

            return false;
        }

        /// <summary>
        /// Deletes by the stored Id from the representative's collection only; a check-in copy in
        /// the check-in collection stays.
        /// </summary>
        public void DeleteTask(Supplier supplier, WpTask task, int representativeId, int customerUserId)
        {
            _database.DeleteById<WpTask>(supplier.Subdomain, representativeId.ToString(), task.Id);
        }

        /// <summary>
        /// One delete call per task, each by Id in the representative's collection.
        /// </summary>
        public void DeleteTask(Supplier supplier, IList<WpTask> tasks, int representativeId, int customerUserId)
        {
            foreach (var task in tasks)
            {
                _database.DeleteById<LvTask>(supplier.Subdomain, representativeId.ToString(), task.Id);
            }
        }

        public void DeleteTask(Supplier supplier, LvTask task, int representativeId, int customerUserId)
        {
            _database.DeleteById<LvTask>(supplier.Subdomain, representativeId.ToString(), task.Id);
        }

        /// <summary>
        /// Side collection names, e.g. representative 42 gives "42_report_absence", "42_check_in"
        /// and "42_delivery".
        /// </summary>
        private string GetAbsentDatabaseKey(int representativeId)
        {
            return $"{representativeId}_report_absence";
        }

        private string GetCheckInDatabaseKey(int representativeId)
        {
            return $"{representativeId}_check_in";
        }

        private string GetDeliveryDatabaseKey(int representativeId)
        {
            return $"{representativeId}_delivery";
        }

        /// <summary>
        /// Reloads absences for a window from 30 days before today to 90 days after, both at local
        /// midnight and sent without UTC conversion. The annotated records go to ReplaceBulk with
        /// every absence already stored, whatever its time.
        /// </summary>
        public async Task FetchAndCacheRepresentativeAbsentListAsync(Supplier supplier, int representativeId)
        {
            bool isJourneyPlanVersion2Enable = _settings.CloudSettings.SettingsJourneyPlan.Version2;

            var fromTimestamp = DateTime.Now.Date;
            fromTimestamp = fromTimestamp.AddDays(-30);

            var toTimestamp = DateTime.Now.Date;
            toTimestamp = toTimestamp.AddDays(90);

            var fetchedData = await _fetch.GetTaskHistoryBasedOnTypeAndTimestamp(supplier, "report_absence", representativeId, fromTimestamp, toTimestamp, isJourneyPlanVersion2Enable);

            AnnotateTaskItems(fetchedData);

            var currentData = GetRepresentativeAbsentList(supplier, representativeId);

            _database.ReplaceBulk(supplier.Subdomain, GetAbsentDatabaseKey(representativeId), currentData, fetchedData);
        }

        /// <summary>
        /// Reloads check-ins for a window, by completion time, with both ends converted to UTC
        /// before the fetch and the default end closing the start's day. Any customer named by a
        /// fetched check-in but missing locally is fetched first, one at a time, before ReplaceBulk
        /// runs on the check-in collection.
        /// </summary>
        public async Task FetchAndCacheRepresentativeCheckInsAsync(Supplier supplier, int representativeId, DateTime fromTimestamp, DateTime? toTimestamp = null)
        {
            bool isJourneyPlanVersion2Enable = _settings.CloudSettings.SettingsJourneyPlan.Version2;

            if (toTimestamp == null)
            {
                toTimestamp = GetToTimeStampFromGivenDateTime(fromTimestamp).ToUniversalTime();
            }
            else
            {
                toTimestamp = toTimestamp.Value.ToUniversalTime();
            }

            fromTimestamp = fromTimestamp.ToUniversalTime();

            var fetchedData = await _fetch.GetTaskHistoryBasedOnTypeAndTimestamp(supplier, "check_in", representativeId, fromTimestamp, toTimestamp.GetValueOrDefault(), isJourneyPlanVersion2Enable);

            AnnotateTaskItems(fetchedData);

            // The stored check-ins of the same window are read before anything is written, so
            // ReplaceBulk gets the old set and the new set.
            var currentData = GetRepresentativeCheckInList(supplier, representativeId, null, false, fromTimestamp, toTimestamp);

            foreach (var item in fetchedData)
            {
                // A check-in without a customer id asks for user 0.
                await FetchCustomerDataForSchedulePageBasedOnCustomerIdAsync(supplier, item.CustomerUserId.GetValueOrDefault());
            }

            _database.ReplaceBulk(supplier.Subdomain, GetCheckInDatabaseKey(representativeId), currentData, fetchedData);
        }

        private async Task FetchCustomerDataForSchedulePageBasedOnCustomerIdAsync(Supplier supplier, int userId)
        {
            /*
            * we need to load all customer user data in case someone else's JP assigned to logged in user
            */
            var user = _userRepository.GetUser(supplier, userId);

            // Only users missing from the local store are fetched.
            if (user == null)
            {
                await _userRepository.FetchAndCacheUserAsync(supplier, userId);
            }
        }

        /// <summary>
        /// Reloads deliveries scheduled in the window into the delivery collection and returns
        /// them; both ends are converted to UTC before the fetch, which is by scheduled time.
        /// </summary>
        public async Task<IList<WpTask>> FetchAndCacheRepresentativeIncompleteDeliveryTaskAsync(Supplier supplier, int representativeId, DateTime fromTimestamp, DateTime? toTimestamp = null)
        {
            bool isJourneyPlanVersion2Enable = _settings.CloudSettings.SettingsJourneyPlan.Version2;
            if (toTimestamp == null)
            {
                var toTimestampFirstValue = GetToTimeStampFromGivenDateTime(fromTimestamp).ToUniversalTime();
                toTimestamp = toTimestampFirstValue;
            }
            else
            {
                toTimestamp = toTimestamp.Value.ToUniversalTime();
            }

            fromTimestamp = fromTimestamp.ToUniversalTime();

            var fetchedData = await _fetch.GetTaskHistoryBasedOnTypeAndTimestampScheduled(supplier, "delivery", representativeId, fromTimestamp, toTimestamp.GetValueOrDefault(), isJourneyPlanVersion2Enable);

            // Only deliveries with an order id are kept; without journey plan version 2 they must
            // also lack a Timestamp, while with version 2 those with one are kept too. Each record
            // must carry TaskData.
            fetchedData = fetchedData
                          .Where(i => (isJourneyPlanVersion2Enable || !i.Timestamp.HasValue) && i.TaskData.OrderId != null)
                          .ToList();

            AnnotateTaskItems(fetchedData);

            var currentData = GetRepresentativeIncompleteDeliveryTaskList(supplier, representativeId, null, fromTimestamp, toTimestamp);

            _database.ReplaceBulk(supplier.Subdomain, GetDeliveryDatabaseKey(representativeId), currentData, fetchedData);

            return fetchedData ?? currentData;
        }

        /// <summary>
        /// Marks one trip delivery uploaded and from-cloud with UTC times and a fresh Id, writes it
        /// to the delivery collection and returns the same object.
        /// </summary>
        public WpTask AnnotateAndCacheTripDeliveryTask(Supplier supplier, int representativeId, WpTask task)
        {
            AnnotateTaskItems(new List<WpTask> { task });

            _database.Upsert(supplier.Subdomain, GetDeliveryDatabaseKey(representativeId), task);

            return task;
        }

        /// <summary>
        /// No condition is added to the query.
        /// </summary>
        public IList<WpTask> GetRepresentativeAbsentList(Supplier supplier, int representativeId)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();

            var localData = _database.Get<WpTask>(supplier.Subdomain, GetAbsentDatabaseKey(representativeId), queryBuilder.ToQuery());

            return localData;
        }

        /// <summary>
        /// Reads the check-in collection, optionally for one customer, over a UTC window on
        /// scheduled or completion time as queryByTimestampScheduled says; the default end is one
        /// second short of a day after the start. Unlike GetTaskHistory the result is not sorted.
        /// </summary>
        public IList<WpTask> GetRepresentativeCheckInList(Supplier supplier, int representativeId, int? customerUserId, bool queryByTimestampScheduled, DateTime fromTimestamp, DateTime? toTimestamp = null)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();

            if (toTimestamp == null)
            {
                var toTimestampFirstValue = GetToTimeStampFromGivenDateTime(fromTimestamp);
                toTimestamp = toTimestampFirstValue.ToUniversalTime();
            }
            else
            {
                toTimestamp = toTimestamp.Value.ToUniversalTime();
            }

            fromTimestamp = fromTimestamp.ToUniversalTime();

            if (customerUserId != null)
            {
                queryBuilder.Equals("CustomerUserId", customerUserId);
            }

            if (queryByTimestampScheduled)
            {
                queryBuilder.GreaterThanOrEqual("TimestampScheduled", fromTimestamp);
                queryBuilder.LessThanOrEqual("TimestampScheduled", toTimestamp);
            }
            else
            {
                queryBuilder.GreaterThanOrEqual("Timestamp", fromTimestamp);
                queryBuilder.LessThanOrEqual("Timestamp", toTimestamp);
            }

            var localData = _database.Get<WpTask>(supplier.Subdomain, GetCheckInDatabaseKey(representativeId), queryBuilder.ToQuery());

            return localData;
        }

        /// <summary>
        /// Reads the delivery collection over a UTC window on scheduled time, optionally for one
        /// customer, without sorting.
        /// </summary>
        public IList<WpTask> GetRepresentativeIncompleteDeliveryTaskList(Supplier supplier, int representativeId, int? customerUserId, DateTime fromTimestamp, DateTime? toTimestamp = null)
        {
            var queryBuilder = LiteDbQueryBuilder.NewQuery();

            if (toTimestamp == null)
            {
                var toTimestampFirstValue = GetToTimeStampFromGivenDateTime(fromTimestamp);
                toTimestamp = toTimestampFirstValue.ToUniversalTime();
            }
            else
            {
                toTimestamp = toTimestamp.Value.ToUniversalTime();
            }

            fromTimestamp = fromTimestamp.ToUniversalTime();

            if (customerUserId != null)
            {
                queryBuilder.Equals("CustomerUserId", customerUserId);
            }

            queryBuilder.GreaterThanOrEqual("TimestampScheduled", fromTimestamp);
            queryBuilder.LessThanOrEqual("TimestampScheduled", toTimestamp);

            var localData = _database.Get<WpTask>(supplier.Subdomain, GetDeliveryDatabaseKey(representativeId), queryBuilder.ToQuery());

            return localData;
        }

        /// <summary>
        /// Marks records as coming from the cloud after normalizing them and filling their ids;
        /// IsTaskCompleted treats either flag as done, so annotated records count as completed.
        /// </summary>
        private void AnnotateTaskItems(IList<WpTask> fetchedData)
        {
            foreach (var item in fetchedData)
            {
                NormalizeTaskProperties(item);

                AnnotateLvCustomerAndRepresentativeId(item);

                item.IsUploaded = true;
                item.IsFromCloud = true;
            }
        }

        /// <summary>
        /// Falls back to the Lv ids only when the generic ones are missing: a null CustomerUserId
        /// takes LvCustomerUserId, e.g. 17, and a RepresentativeId of 0 takes LvRepresentativeId.
        /// </summary>
        private void AnnotateLvCustomerAndRepresentativeId(WpTask task)
        {
            task.CustomerUserId = task.CustomerUserId ?? task.LvCustomerUserId;
            task.RepresentativeId = task.RepresentativeId == 0 ? task.LvRepresentativeId : task.RepresentativeId;
        }

        /// <summary>
        /// Both ids must be non-null, since .Value throws otherwise, and task must be a
        /// TakeCountTakeOrderTask, as the casts below assume. A history record is written first
        /// unless one is already completed, then the ids are set on the task and it is queued as
        /// pending.
        /// </summary>
        public void UpsertPendingTakeCountTakeOrderTask(ITask task, WpUser user, Supplier supplier, int? orderId, int? stockCountEventId, DateTime scheduledDate, bool isUserToVisit)
        {
            var taskData = new WpTaskData
            {
                OrderId = orderId.Value,
                StockCountEventId = stockCountEventId.Value
            };

            NormalizeTaskPropertiesAndUpsertPendingTasksToDatabase(supplier, user, task, taskData, scheduledDate, isUserToVisit);

            (task as TakeCountTakeOrderTask).OrderId = orderId.Value;
            (task as TakeCountTakeOrderTask).StockCountEventId = stockCountEventId.Value;

            InsertPendingTask(supplier, task as BaseTask);
        }

        /// <summary>
        /// Writes a history record for a document task unless one is already completed, and queues
        /// the task as pending only when toInsertPendingTaskToCloud is true; a null orderId is
        /// stored as 0.
        /// </summary>
        public void UpsertPendingDocumentRelatedTask(ITask task, Supplier supplier, WpUser user, int? orderId, DateTime scheduledDate, bool isUserToVisit, bool toInsertPendingTaskToCloud = false)
        {
            var taskData = new WpTaskData
            {
                OrderId = orderId.GetValueOrDefault(),
            };

            NormalizeTaskPropertiesAndUpsertPendingTasksToDatabase(supplier, user, task, taskData, scheduledDate, isUserToVisit);

            if (toInsertPendingTaskToCloud)
            {
                InsertPendingTask(supplier, task as BaseTask);
            }
        }

        /// <summary>
        /// Replaces the task's TaskData with one holding only the stock count event id, dropping
        /// earlier data. The pending copy gets a completion time of now in UTC when missing, and a
        /// label from the configured stock count task or the app resource. The history record is
        /// written before the pending copy is queued.
        /// </summary>
        public void UpsertPendingStockCountTaskAndUpdateToLocalDatabase(Supplier supplier, WpTask task, int representativeId, int customerUserId, int stockCountEventId)
        {
            task.TaskData = new WpTaskData
            {
                StockCountEventId = stockCountEventId,
            };

            // The pending copy is made before the history record is normalized; InsertPendingTask
            // normalizes the copy itself.
            var task2 = BaseTask.FromWpTask(task);

            if (task2.CompletedAt == null || task2.CompletedAt == DateTime.MinValue)
            {
                task2.CompletedAt = DateTime.UtcNow;
            }

            if (task2.TaskLabel.IsNullOrEmpty())
            {
                string pendingStockCount = GetAvailableEnabledTask().FirstOrDefault(t => t.TaskType == "take_stock_count")?.TaskLabel ?? AppResource.StockCount;

                task2.TaskLabel = pendingStockCount;
            }

            UpsertTaskToLocalDatabase(supplier, task, representativeId, customerUserId);

            InsertPendingTask(supplier, task2);
        }

        /// <summary>
        /// Marks the task not uploaded, stores the event id, converts it to a history record for
        /// its visitor and visitee and writes it. It is not put in the PendingTask collection, yet
        /// the same PendingTaskCreated message as InsertPendingTask is sent.
        /// </summary>
        public void InsertOfflineStockCountTaskToLocalDatabase(Supplier supplier, StockCountTask task, string stockCountEventId)
        {
            task.IsUploaded = false;
            task.OfflineableStockCountEventId = stockCountEventId;

            UpsertTaskToLocalDatabase(supplier, task.ToWpTask(), task.VisitorId, task.VisiteeId);

            MessagingCenter.Send<object, ITask>(this, "PendingTaskCreated", task);
        }

        /// <summary>
        /// Builds a history record for the task and writes it unless IsTaskCompleted already finds
        /// one done for this customer and type. CompletedAt is set to now in UTC when missing or
        /// MinValue, which changes the caller's task too.
        /// </summary>
        private void NormalizeTaskPropertiesAndUpsertPendingTasksToDatabase(Supplier supplier, WpUser user, ITask task, WpTaskData taskData, DateTime? scheduledDate, bool isUserToVisit)
        {
            if (task.CompletedAt == null || task.CompletedAt == DateTime.MinValue)
            {
                task.CompletedAt = DateTime.UtcNow;
            }

            // The representative is the session's current user, TimestampScheduled is set only for
            // a scheduled visit, and the record starts not uploaded.
            var normalizedTask = new WpTask(task.CompletedAt.GetValueOrDefault(), task.TaskType, user.Id)
            {
                RepresentativeId = _session.CurrentUser.Id,
                TaskData = taskData,
                TimestampScheduled = isUserToVisit ? scheduledDate : null,
                IsUploaded = false
            };

            // Scheduled visits are checked from the date of the record's Timestamp, unscheduled
            // ones from scheduledDate; either way the window is one day, searched on
            // TimestampScheduled or Timestamp as isUserToVisit says.
            var isTaskCompleted = isUserToVisit
                ? IsTaskCompleted(supplier, normalizedTask.RepresentativeId, normalizedTask.CustomerUserId.GetValueOrDefault(), isUserToVisit, normalizedTask.Timestamp.GetValueOrDefault().Date, normalizedTask.TaskType)
                : IsTaskCompleted(supplier, normalizedTask.RepresentativeId, normalizedTask.CustomerUserId.GetValueOrDefault(), isUserToVisit, scheduledDate.GetValueOrDefault(), normalizedTask.TaskType);

            if (isTaskCompleted)
            {
                return;
            }

            UpsertTaskToLocalDatabase(supplier, normalizedTask, _session.CurrentUser.Id, user.Id);
        }

        /// <summary>
        /// Fetches the mock journey plan list through the cooldown service under "JourneyPlanMock"
        /// with the value 30 and isForced. Offline it returns an empty list at once; online it
        /// returns the fetched list only when the cooldown ran the fetch, and an empty list
        /// otherwise. Nothing is stored.
        /// </summary>
        public async Task<LvJourneyPlanList> FetchJourneyPlanMockDataAsync(Supplier supplier, bool isForced = false)
        {
            var fetchedData = new LvJourneyPlanList();
            var localData = new LvJourneyPlanList();
            var isDataFetched = false;

            if (!_settings.IsOnline())
            {
                return localData;
            }

            // isDataFetched is set inside the delegate, so it tells whether the cooldown let the
            // fetch run.
            await _cooldown.Run(supplier, "JourneyPlanMock", async () =>
            {
                isDataFetched = true;

                fetchedData = await _fetch.FetchJourneyPlanMockData();
            }, 30, isForced);

            return isDataFetched ? fetchedData : localData;
        }

        /// <summary>
        /// A null result from the fetch becomes an empty list.
        /// </summary>
        public async Task<LvJourneyPlanList> GetJourneyPlanMockDataAsync(Supplier supplier, bool isForced = false)
        {
            return await FetchJourneyPlanMockDataAsync(supplier, isForced) ?? new LvJourneyPlanList();
        }

        /// <summary>
        /// Builds one product check row per rule of the matching plan task, from the first customer
        /// entry of that rule that matches the visitee; a missing plan task or rule list gives an
        /// empty list.
        /// </summary>
        private List<ProductCheckItemViewModel> GetProductCheckItemViewModel(IList<LvTaskFromJourneyPlan> journeyPlanTasks, WpUser selectedCustomer, string taskType, int journeyPlanTaskId)
        {
            List<ProductCheckItemViewModel> productCheckItemViewModels = new List<ProductCheckItemViewModel>();

            LvTaskFromJourneyPlan journeyPlanTask = journeyPlanTasks.FirstOrDefault(i => i.Id == journeyPlanTaskId);

            if (journeyPlanTask == null || journeyPlanTask?.TaskRule?.Rules == null)
            {
                return productCheckItemViewModels;
            }

            journeyPlanTask.TaskRule.Rules.ForEach(rule =>
            {
                foreach (var customer in rule.Customers)
                {
                    if (IsCustomerDetailsValid(customer, selectedCustomer))
                    {
                        try
                        {
                            ProductCheckItemViewModel productCheckItemViewModel = new ProductCheckItemViewModel(rule, journeyPlanTask.TaskRule.TaskRuleId)
                            {
                                IsEnable = customer.Data?.IsEnable ?? false,
                                ReferencePrice = customer.Data?.ReferencePrice ?? decimal.Zero
                            };

                            productCheckItemViewModels.Add(productCheckItemViewModel);
                            // The break ends only the current rule's customer loop, so each rule
                            // adds at most one row; if building a row throws, the next customer
                            // entry of that rule is tried.
                            break; // after merge, previously duplicated tasks load multiple, and will break the logic.
                        }
                        catch (Exception)
                        {
                            // intentionally left blank to continue the loop
                        }
                    }
                }
            });

            return productCheckItemViewModels;
        }

        /// <summary>
        /// Returns a copy of the plan task's questions when taskType contains "question" and an
        /// empty list otherwise; an unknown plan task id also gives an empty list.
        /// </summary>
        private List<LvTaskQuestion> GetTaskQuestions(IList<LvTaskFromJourneyPlan> journeyPlanTasks, WpUser selectedCustomer, string taskType, int journeyPlanTaskId)
        {
            List<LvTaskQuestion> questions = new List<LvTaskQuestion>();

            LvTaskFromJourneyPlan journeyPlanTask = journeyPlanTasks.FirstOrDefault(i => i.Id == journeyPlanTaskId);

            if (journeyPlanTask == null)
            {
                return questions;
            }

            if (taskType.Contains("question"))
            {
                questions = journeyPlanTask.Question.ToList();
            }

            return questions;
        }

        /// <summary>
        /// A customer entry matches when any one criterion holds: the same customer id, the
        /// visitee's chain, channel, classification or region contained in the entry's value, or a
        /// price tag containing the entry's tier. A null visitee becomes id 0 with empty strings
        /// and no tags, so it can match only an entry with CustomerId 0.
        /// </summary>
        public bool IsCustomerDetailsValid(LvCustomer lvCustomer, WpUser selectedCustomer)
        {
            int customerUserId = selectedCustomer?.Id ?? 0;
            string customerChain = selectedCustomer?.Chain ?? string.Empty;
            string customerChannel = selectedCustomer?.Channel ?? string.Empty;
            string customerClassification = selectedCustomer?.Classification ?? string.Empty;
            string customerRegion = selectedCustomer?.Region ?? string.Empty;
            IList<string> customerPriceTag = selectedCustomer?.PriceTags ?? new List<string>();

            var checkFirst = lvCustomer.CustomerId == customerUserId;

            // An empty visitee value never matches, so no entry can match through a field the
            // visitee lacks.
            var checkTwo = !string.IsNullOrEmpty(customerChain)
                ? lvCustomer.CustomerChain?.Contains(customerChain) ?? false
                : false;

            var checkThree = !string.IsNullOrEmpty(customerChannel)
                ? lvCustomer.CustomerChannel?.Contains(customerChannel) ?? false
                : false;

            var checkFour = !string.IsNullOrEmpty(customerClassification)
                ? lvCustomer.CustomerClassification?.Contains(customerClassification) ?? false
                : false;

            var checkFive = !string.IsNullOrEmpty(customerRegion)
                ? lvCustomer.CustomerRegion?.Contains(customerRegion) ?? false
                : false;

            var checkSix = false;
            // Each tag is tested by substring, so a tag "GoldPlus" matches tier "Gold".
            if (lvCustomer.CustomerTier != null && !customerPriceTag.IsNullOrEmpty())
            {
                checkSix = customerPriceTag?.Any(i => i.Contains(lvCustomer.CustomerTier)) ?? false;
            }

            return checkFirst || checkTwo || checkThree || checkFour || checkFive || checkSix;
        }
    }
}
