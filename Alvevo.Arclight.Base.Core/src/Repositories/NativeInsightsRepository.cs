/*
 * Keeps caches for each administrator of native insights data: sales and collection charts, top
 * customers and products, KPI details, the v2 overall analysis, and check-in tasks for call rate.
 * Most keys are built as "{userId}_{mode}" inside the supplier's subdomain store. Each
 * FetchAndCache method runs its fetch through the cooldown service under its own fixed name, so
 * each kind of data is throttled separately. The cache is replaced only when the fetch returns
 * data. Where the run yields null, most of these methods fall back to the cached copy that the
 * matching Get method reads. Call rate merges server task history from the task repository with
 * today's local tasks when the server path does not deliver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Adapter;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.NativeInsights;
using Alvevo.Arclight.Base.Core.Models.NativeInsightsV2;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using Alvevo.SharedLibrary.Services;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    public class NativeInsightsRepository : INativeInsightsRepository
    {
        private readonly IDatabaseService _database;
        private readonly ICooldownService _cooldown;
        private readonly IFetchService _fetch;
        private readonly ITaskRepository _taskRepository;
        private readonly ITaskHistoryService _taskHistoryService;
        /// <summary>
        /// Mode suffix for the KPI cache key, giving keys such as "42_kpi".
        /// </summary>
        private const string KpiDatabaseKey = "kpi";

        public NativeInsightsRepository(
            IDatabaseService database,
            ICooldownService cooldown,
            IFetchService fetch,
            ITaskRepository taskRepository,
            ITaskHistoryService taskHistoryService)
        {
            _database = database;
            _cooldown = cooldown;
            _fetch = fetch;
            _taskRepository = taskRepository;
            _taskHistoryService = taskHistoryService;
        }

        public async Task<NativeInsightsChart> FetchAndCacheSalesNativeInsightsChartAsync(Supplier supplier, WpUser user, bool isForced = false)
        {
            // Read before the cooldown run, so it is the pre-fetch snapshot. It is returned when
            // the run yields null, for example when the fetch returns nothing.
            var currentData = GetNativeInsightsChart(supplier, user, "sales");

            var fetchedResult = await _cooldown.Run(supplier, "native_insights_chart_sales", async () =>
            {
                var dateTimeToday = DateTime.Now;
                var data = await _fetch.GetNativeInsightsChartAsync(supplier, user, dateTimeToday, "sales");

                if (data != null)
                {
                    // Annotated before storing, so the cached values already carry their series'
                    // date type.
                    AnnotateNativeInsightsChart(data);

                    // Deleting before inserting leaves a single chart under the key. That is why
                    // GetNativeInsightsChart can use GetOne with an empty query.
                    _database.DeleteAll<NativeInsightsChart>(supplier.Subdomain, GetDatabaseKey(user.Id, "sales"));
                    _database.Insert(supplier.Subdomain, GetDatabaseKey(user.Id, "sales"), data);
                }

                return data;
            }, isForced: isForced);

            return fetchedResult ?? currentData;
        }

        /// <summary>
        /// Same flow as the sales chart, with the "collection" mode for both the fetch and the
        /// cache key.
        /// </summary>
        public async Task<NativeInsightsChart> FetchAndCacheCollectionNativeInsightsChartAsync(Supplier supplier, WpUser user, bool isForced = false)
        {
            var currentData = GetNativeInsightsChart(supplier, user, "collection");

            var fetchedResult = await _cooldown.Run(supplier, "native_insights_chart_collection", async () =>
            {
                var dateTimeToday = DateTime.Now;
                var data = await _fetch.GetNativeInsightsChartAsync(supplier, user, dateTimeToday, "collection");

                if (data != null)
                {
                    AnnotateNativeInsightsChart(data);

                    _database.DeleteAll<NativeInsightsChart>(supplier.Subdomain, GetDatabaseKey(user.Id, "collection"));
                    _database.Insert(supplier.Subdomain, GetDatabaseKey(user.Id, "collection"), data);
                }

                return data;
            }, isForced: isForced);

            return fetchedResult ?? currentData;
        }

        public async Task<IList<NativeInsightsTopCustomerProductItem>> FetchAndCacheTopCustomersAsync(Supplier supplier, WpUser user, bool isForced = false)
        {
            var dateTimeToday = DateTime.Now;

            var fetchedResult = await _cooldown.Run(supplier, "native_insights_top_customers", async () =>
            {
                var data = await _fetch.GetNativeInsightsTopCustomersAsync(supplier, user, dateTimeToday);
                
                if (data != null)
                {
                    // Stored sorted by Id. The whole list under "{userId}_{Sales}_{Customers}" is
                    // swapped in one ReplaceAll call.
                    data = data.OrderBy(i => i.Id).ToList();

                    // Replace the whole cache of the current administrator.
                    _database.ReplaceAll(supplier.Subdomain, GetDatabaseKey(user.Id, AppResource.Sales + "_" + AppResource.Customers), data);
                }

                return data;
            }, isForced: isForced);

            // Unlike the charts, the fallback is read after the run. Because the cache is written
            // only when data came back, a null result means the unchanged earlier cache is read.
            return fetchedResult ?? GetTopCustomers(supplier, user);
        }

        /// <summary>
        /// Mirrors FetchAndCacheTopCustomersAsync, keyed on the Products resource instead of
        /// Customers.
        /// </summary>
        public async Task<IList<NativeInsightsTopCustomerProductItem>> FetchAndCacheTopProductsAsync(Supplier supplier, WpUser user, bool isForced = false)
        {
            var dateTimeToday = DateTime.Now;

            var fetchedResult = await _cooldown.Run(supplier, "native_insights_top_products", async () =>
            {
                var data = await _fetch.GetNativeInsightsTopProductsAsync(supplier, user, dateTimeToday);

                if (data != null)
                {
                    data = data.OrderBy(i => i.Id).ToList();

                    // Replace the whole cache of the current administrator.
                    _database.ReplaceAll(supplier.Subdomain, GetDatabaseKey(user.Id, AppResource.Sales + "_" + AppResource.Products), data);
                }

                return data;
            }, isForced: isForced);

            return fetchedResult ?? GetTopProducts(supplier, user);
        }

        public async Task<NativeInsightsKpiDetails> FetchAndCacheNativeInsightsKpiAsync(Supplier supplier, WpUser user, bool isForced = false)
        {
            var dateTimeToday = DateTime.Now;

            // There is no cache fallback here: whatever the run yields, including null, goes
            // straight to the caller. Cached KPI details are read only through
            // GetNativeInsightsKpiDetails.
            return await _cooldown.Run(supplier, "native_insights_kpi", async () =>
            {
                NativeInsightsKpi originalKpiData = await _fetch.GetNativeInsightsKpiDetailsAsync(supplier, user, dateTimeToday);
                NativeInsightsKpiDetails data = null;

                //check if the api call succeeded and returned valid data
                if (originalKpiData != null && !originalKpiData.Values.IsNullOrEmpty()) //api call succeeded and returned valid data
                {
                    // Raw KPI values are converted to the details model before caching. A null
                    // result or empty Values leaves the cache untouched and the run returns null.
                    var adapter = new NativeInsightsKpiToNativeInsightsKpiDetailsAdapter();
                    data = adapter.ConvertTo(originalKpiData);

                    _database.DeleteAll<NativeInsightsKpiDetails>(supplier.Subdomain, GetDatabaseKey(user.Id, KpiDatabaseKey));
                    _database.Insert(supplier.Subdomain, GetDatabaseKey(user.Id, KpiDatabaseKey), data);
                }

                return data;
            }, isForced: isForced);
        }

        public NativeInsightsChart GetNativeInsightsChart(Supplier supplier, WpUser user, string insightsMode)
        {
            // An empty query makes GetOne return whichever record is stored under the key. The
            // delete-then-insert in the fetch methods keeps that record unique.
            var query = LiteDbQueryBuilder.NewQuery();
            return _database.GetOne<NativeInsightsChart>(supplier.Subdomain, GetDatabaseKey(user.Id, insightsMode), query.ToQuery());
        }

        /// <summary>
        /// Copies each series' date type down onto every value in that series. For example, every
        /// value inside a series whose date type is monthly gets monthly.
        /// </summary>
        private void AnnotateNativeInsightsChart(NativeInsightsChart insightsChart)
        {
            foreach (var chartData in insightsChart.NativeInsightsCharts)
            {
                foreach (var chartDataValue in chartData.NativeInsightsChartDataValues)
                {
                    chartDataValue.NativeInsightsDateType = chartData.NativeInsightsDateType;
                }
            }
        }

        public IList<NativeInsightsTopCustomerProductItem> GetTopCustomers(Supplier supplier, WpUser user)
        {
            return _database.GetAll<NativeInsightsTopCustomerProductItem>(supplier.Subdomain, GetDatabaseKey(user.Id, AppResource.Sales + "_" + AppResource.Customers));
        }

        public IList<NativeInsightsTopCustomerProductItem> GetTopProducts(Supplier supplier, WpUser user)
        {
            return _database.GetAll<NativeInsightsTopCustomerProductItem>(supplier.Subdomain, GetDatabaseKey(user.Id, AppResource.Sales + "_" + AppResource.Products));
        }

        public NativeInsightsKpiDetails GetNativeInsightsKpiDetails(Supplier supplier, WpUser user)
        {
            var query = LiteDbQueryBuilder.NewQuery();

            return _database.GetOne<NativeInsightsKpiDetails>(supplier.Subdomain, GetDatabaseKey(user.Id, KpiDatabaseKey), query.ToQuery());
        }

        /// <summary>
        /// Representative 42 with mode "sales" gives "42_sales". The v2 insights cache uses the
        /// bare user id instead, so the two never share a key.
        /// </summary>
        private string GetDatabaseKey(int representativeId, string insightsMode)
        {
            return $"{representativeId}_{insightsMode}";
        }


        //Native insights endpoint v2
        public async Task<NativeInsightsOverallAnalysisModel> FetchAndCacheNativeInsightsAsync(Supplier supplier, WpUser user, bool isForced = false)
        {
            try // We wrap this in a try-catch since the API endpoint is still new
            {
                // The run's return value is discarded. The result is always read back from the
                // cache, so the caller gets the freshly stored insights, or else the earlier
                // cache, or else null.
                await _cooldown.Run(supplier, "native_insights", async () =>
                {
                    var insights = await _fetch.GetNativeInsightsAsync(supplier, user);

                    if (insights != null)
                    {
                        // Clear all current cache of the current administrator.
                        // Always clear after the fetch succeeds
                        _database.DeleteAll<NativeInsightsOverallAnalysisModel>(supplier.Subdomain,
                            $"{user.Id}");

                        _database.Insert(supplier.Subdomain, $"{user.Id}", insights);
                    }

                    return insights;
                }, isForced: isForced);

                return GetNativeInsights(supplier, user);
            }
            catch (Exception)
            {
                // Any exception on the fetch path falls back to whatever is already cached for
                // this user.
                return GetNativeInsights(supplier, user);
            }
        }

        public NativeInsightsOverallAnalysisModel GetNativeInsights(Supplier supplier, WpUser user)
        {
            var result = _database
                .GetAll<NativeInsightsOverallAnalysisModel>(supplier.Subdomain,
                    $"{user.Id}");

            // Returns the first stored record, or null when nothing is cached for the user.
            if (result.Count > 0)
            {
                return result.FirstOrDefault();
            }

            return null;
        }


        
        /// <summary>
        /// Returns the administrator's tasks whose type contains "check_in". The server covers the
        /// current month so far; when the server path does not deliver, only today's local tasks
        /// are used. The result is never null; nothing found gives an empty list.
        /// </summary>
        public async Task<IList<WpTask>> FetchAndCacheCallRateAsync(Supplier supplier, WpUser user, bool isForced = false)
        {
            //Get the required timestamps for tasks fetching
            var todayDateTime = DateTime.Now.Date;

            // Midnight at the start of tomorrow. Subtracting one second below makes it 23:59:59
            // today.
            var nextDayDateTime = DateTime.Now.AddDays(1).Date;

            // Midnight on the first day of the current month.
            DateTime fromFirstDayDayOfMonthTimestamp = new DateTime(todayDateTime.Year, todayDateTime.Month, 1);

            // Stays false if the cooldown does not invoke the body. In that case the local
            // fallback also covers a throttled run.
            bool isDataFetched = false;

            List<WpTask> taskHistory = new List<WpTask>();

            await _cooldown.Run(supplier, "native_insights_call_rate", async () =>
            {
                try
                {
                    isDataFetched = true;
                    // The window runs from 23:59:59 on the last day of the previous month to
                    // 23:59:59 today. The one-second shifts keep midnight of the first day inside
                    // the range and tomorrow's midnight out of it.
                    var serverTasks = await _taskRepository.FetchAndCacheTaskHistoryAsync(supplier, user.Id, null, false, fromFirstDayDayOfMonthTimestamp.AddSeconds(-1), nextDayDateTime.AddSeconds(-1));
                    if (!serverTasks.IsNullOrEmpty())
                    {
                        taskHistory.AddRange(serverTasks.ToList());
                    }
                }
                catch
                {
                    // AddRange is the last step in the try, so a failure adds no server tasks. The
                    // flag resets to switch to the local tasks.
                    isDataFetched = false;
                }

            }, isForced: isForced);

            //We are going to add our local tasks just in case the API Fails
            if (!isDataFetched)
            {
                isDataFetched = true;
                //We also fetch from the local database as well
                var localTasks = _taskHistoryService.GetAllTasks(supplier, user.Id);
                // Local tasks are limited to today, a narrower window than the month-to-date
                // server request. Tasks without a timestamp are dropped.
                localTasks = localTasks.Where(i => i.Timestamp.HasValue && i.Timestamp.Value.Date == todayDateTime).ToList();

                if (!localTasks.IsNullOrEmpty())
                {
                    foreach (var history in localTasks)
                    {
                        //If empty add it 
                        if (taskHistory.IsNullOrEmpty())
                        {
                            // In this branch taskHistory starts empty, since no server tasks were
                            // added, so the first local task always goes in here.
                            taskHistory.Add(history);
                        }
                        else
                        {
                            //Lets make sure we don`t add tasks with the same ids twice
                            if (!taskHistory.Any(i => history.Id.Contains(i.Id)))
                            {
                                // A task is skipped when its Id contains the Id of any task
                                // already in the list. The check is a containment test on Ids, not
                                // plain equality.
                                taskHistory.Add(history);
                            }
                        }
                    }
                }
            }

            if (taskHistory.IsNullOrEmpty())
            {
                return new List<WpTask>();
            }
            else
            {
                //We are going to filter it locally for check in task type
                var data = taskHistory.Where(i => i.TaskType.Contains("check_in")).ToList();

                if (data.IsNullOrEmpty())
                {
                    return new List<WpTask>();
                }
                return data.ToList();
            }
        }
    }
}
