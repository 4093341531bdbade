/*
 * Keeps a supplier's trip summaries and its current trip start/end record in the local database,
 * and rebuilds the summaries from cloud orders. FetchAndCacheTripSummaryAsync groups the orders of
 * the last seven days by trip ID, where an ID has the form agent-yyyyMMdd-number, and caches them
 * unless the cached list already matches today's orders. GetLocalStartEndTripSummary picks the
 * next trip ID and stores it as an ongoing record with Id 0. EndTripSummary stores that ID again
 * under Id 1, and IsTripOngoing and the summary status read that Id back. All local data is keyed
 * by the supplier's Subdomain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.SharedLibrary.Services;
using Xamarin.Essentials.Interfaces;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    using Alvevo = Alvevo.Arclight.Base.Core.Models.Alvevo;
    using WordPress = Alvevo.Arclight.Base.Core.Models.WordPress;

    public class TripSummaryRepository : ITripSummaryRepository
    {
        /// <summary>
        /// Every local read, write and delete passes the supplier's Subdomain, so each supplier
        /// keeps its own trip summaries and start/end record.
        /// </summary>
        private readonly IDatabaseService _databaseService;
        private readonly ISessionService _sessionService;
        private readonly IFetchService _fetchService;
        /// <summary>
        /// Only NetworkAccess.Internet counts as online here; any other state is handled as
        /// offline.
        /// </summary>
        private readonly IConnectivity _connectivity;
        /// <summary>
        /// Supplies the currency symbol copied into each summary built during a rebuild.
        /// </summary>
        private readonly ISettingsService _settingsService;
        private readonly IOrderIntegrityService _orderIntegrityService;

        public TripSummaryRepository(
            IDatabaseService databaseService,
            ISessionService sessionService,
            IFetchService fetchService,
            IConnectivity connectivity,
            ISettingsService settingsService,
            IOrderIntegrityService orderIntegrityService)
        {
            _databaseService = databaseService;
            _sessionService = sessionService;
            _fetchService = fetchService;
            _connectivity = connectivity;
            _settingsService = settingsService;
            _orderIntegrityService = orderIntegrityService;
        }

        /// <summary>
        /// Both overloads write into the supplier's Subdomain store; FetchAndCacheTripSummaryAsync
        /// uses the list form after a rebuild.
        /// </summary>
        public void UpsertLocalTripSummary(Alvevo.Supplier supplier, TripSummaryModel tripSummaryModel)
        {
            _databaseService.Upsert(supplier.Subdomain, tripSummaryModel);
        }

        public void UpsertLocalTripSummary(Alvevo.Supplier supplier, IList<TripSummaryModel> tripSummaryModel)
        {
            _databaseService.Upsert(supplier.Subdomain, tripSummaryModel);
        }

        public IList<TripSummaryModel> GetAllLocalTripSummary(Alvevo.Supplier supplier)
        {
            return _databaseService.GetAll<TripSummaryModel>(supplier.Subdomain);
        }

        /// <summary>
        /// Clears only the trip summaries for this supplier and leaves the start/end record in
        /// place.
        /// </summary>
        public void DeleteAllLocalTripSummary(Alvevo.Supplier supplier)
        {
            _databaseService.DeleteAll<TripSummaryModel>(supplier.Subdomain);
        }

        public void UpsertLocalStartEndTripSummary(Alvevo.Supplier supplier, StartEndTripSummaryModel tripSummaryModel)
        {
            _databaseService.Upsert(supplier.Subdomain, tripSummaryModel);
        }

        public IList<StartEndTripSummaryModel> GetAllLocalStartEndTripSummary(Alvevo.Supplier supplier)
        {
            return _databaseService.GetAll<StartEndTripSummaryModel>(supplier.Subdomain);
        }

        /// <summary>
        /// Needs at least one agent code and uses only the first. With an empty store, the number
        /// comes from the cached or fetched summaries; otherwise it comes from the stored record
        /// and from whether the cloud has orders for its ID. Either way, the returned record
        /// carries Id 0, which marks it as ongoing.
        /// </summary>
        public async Task<StartEndTripSummaryModel> GetLocalStartEndTripSummary(Alvevo.Supplier supplier, IList<string> agentCodes, DateTime tripStartDateTime)
        {
            var agentCode = agentCodes[0];
            var tripStartDateTimeString = tripStartDateTime.ToString("yyyyMMdd");
            var tripIDWithoutIndex = $"{agentCode}-{tripStartDateTimeString}";
            var startEndTripModel = GetAllLocalStartEndTripSummary(supplier);
            var modelToBeReturn = new StartEndTripSummaryModel();
            if (startEndTripModel.Count == 0)
            {
                var currentTripSummary = await FetchAndCacheTripSummaryAsync(supplier, tripStartDateTime, agentCodes);
                var latestTripId = currentTripSummary.Count > 0 ? currentTripSummary.FirstOrDefault().TripID : new TripSummaryModel().TripID;
                // Only the first summary's ID is checked. A null ID, or one for another agent or
                // day, means no trip exists yet for this agent and day, so numbering starts at 1
                // and the record is flagged IsTripIdAvailable.
                if (latestTripId?.Contains(tripIDWithoutIndex) != true)
                {
                    modelToBeReturn = new StartEndTripSummaryModel() { Id = 0, TripID = $"{agentCode}-{tripStartDateTimeString}-1", TripStartDateTime = tripStartDateTime, IsTripIdAvailable = true };
                    UpsertLocalStartEndTripSummary(supplier, modelToBeReturn);
                    return modelToBeReturn;
                }
                // The number is one more than the count of cached summaries for this agent and day.
                // For example, 2 such summaries give the suffix "-3".
                modelToBeReturn = new StartEndTripSummaryModel { Id = 0, TripID = $"{agentCode}-{tripStartDateTimeString}-{currentTripSummary.Count(i => i.TripID?.Contains(tripIDWithoutIndex) == true) + 1}", TripStartDateTime = tripStartDateTime, IsTripIdAvailable = true };
                UpsertLocalStartEndTripSummary(supplier, modelToBeReturn);
                return modelToBeReturn;
            }
            // This prefers an ended trip record (Id 1), as written by EndTripSummary, and
            // otherwise uses the stored record.
            var startEndTripModelSelected = startEndTripModel.Where(i => i.Id == 1).FirstOrDefault() ?? startEndTripModel.FirstOrDefault();
            var previousTripIDNumber = GetTripIDNumber(startEndTripModelSelected.TripID);
            var fetchCloudTripSummary = await FetchCloudTripSummaryBasedOnTripIDAsync(supplier, startEndTripModelSelected.TripID);
            // A previous trip of another agent or day restarts the numbering at 1. Otherwise the
            // number advances only if the previous trip ID has online orders; a trip that ended
            // without orders gives its number to the next trip.
            var newTripIDNumber = startEndTripModelSelected.TripID?.Contains(tripIDWithoutIndex) != true ? 1 : fetchCloudTripSummary.Count > 0 ? previousTripIDNumber + 1 : previousTripIDNumber;
            modelToBeReturn = new StartEndTripSummaryModel { Id = 0, TripID = $"{agentCode}-{tripStartDateTimeString}-{newTripIDNumber.ToString()}", TripStartDateTime = tripStartDateTime };
            // Clearing first means the store holds only the new record, so later FirstOrDefault
            // reads see this one.
            DeleteAllLocalStartEndTripSummary(supplier);
            UpsertLocalStartEndTripSummary(supplier, modelToBeReturn);
            return modelToBeReturn;
        }

        /// <summary>
        /// An empty store is left unchanged and a new default model is returned. Otherwise the
        /// ongoing record (Id 0), or else the first record, is stored again as the only record with
        /// Id 1, keeping its start time and availability flag.
        /// </summary>
        public async Task<StartEndTripSummaryModel> EndTripSummary(Alvevo.Supplier supplier, IList<string> agentCodes, DateTime tripStartDateTime)
        {
            var agentCode = agentCodes[0];
            var tripStartDateTimeString = tripStartDateTime.ToString("yyyyMMdd");
            var startEndTripModel = GetAllLocalStartEndTripSummary(supplier);
            if (startEndTripModel.Count != 0)
            {
                var startEndTripModelSelected = startEndTripModel.Where(i => i.Id == 0).FirstOrDefault() ?? startEndTripModel.FirstOrDefault();
                // The ID is rebuilt from its first three dash parts, so the stored ID must have at
                // least three; any further parts are dropped.
                var str = GetTripIDArray(startEndTripModelSelected.TripID);
                var endTripModel = new StartEndTripSummaryModel { Id = 1, TripID = $"{str[0]}-{str[1]}-{str[2]}", TripStartDateTime = startEndTripModelSelected.TripStartDateTime, IsTripIdAvailable = startEndTripModelSelected.IsTripIdAvailable };
                DeleteAllLocalStartEndTripSummary(supplier);
                UpsertLocalStartEndTripSummary(supplier, endTripModel);
                return endTripModel;
            }
            return new StartEndTripSummaryModel();
        }

        public void DeleteAllLocalStartEndTripSummary(Alvevo.Supplier supplier)
        {
            _databaseService.DeleteAll<StartEndTripSummaryModel>(supplier.Subdomain);
        }

        /// <summary>
        /// The query ID is only the date in yyyyMMdd form, with no agent code.
        /// </summary>
        public async Task<IList<WordPress.WpOrder>> FetchCloudTripSummaryBasedOnDateTimeAsync(Alvevo.Supplier supplier, DateTime dateTime)
        {
            var tripId = dateTime.ToString("yyyyMMdd");
            return await _fetchService.GetOrdersByTripIdAsync(supplier, tripId);
        }

        public async Task<IList<WordPress.WpOrder>> FetchCloudTripSummaryBasedOnTripIDAsync(Alvevo.Supplier supplier, string tripID)
        {
            return await _fetchService.GetOrdersByTripIdAsync(supplier, tripID);
        }

        /// <summary>
        /// Needs at least one agent code. When offline, it returns the cached list untouched. When
        /// online, it first fetches today's orders for the agent as a freshness check, and it
        /// rebuilds the cache from seven days of orders only when that check fails.
        /// </summary>
        public async Task<IList<TripSummaryModel>> FetchAndCacheTripSummaryAsync(Alvevo.Supplier supplier, DateTime dateTime, IList<string> agentCodes)
        {
            IList<TripSummaryModel> currentLocalTripSummary = GetAllLocalTripSummary(supplier);
            var fetchedOrders = new List<WordPress.WpOrder>();
            var currentTripIdToSearch = $"{agentCodes[0]}-{dateTime.ToString("yyyyMMdd")}";
            var isLatest = false;
            if (_connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
            {
                return currentLocalTripSummary;
            }
            // Sorting by descending trip number puts the highest-numbered trip first; each order's
            // TripID must therefore parse with GetTripIDNumber.
            fetchedOrders = (await FetchCloudTripSummaryBasedOnTripIDAsync(supplier, currentTripIdToSearch)).OrderByDescending(i => GetTripIDNumber(i.TripID)).ToList();

            // The cache counts as current when its first summary has the same ID, ignoring case,
            // as the top fetched order and holds as many orders as were fetched. For example, a
            // cached AG-yyyyMMdd-2 with 3 orders matches 3 fetched orders topped by that ID, but
            // not 4.
            if (currentLocalTripSummary.Count > 0 && fetchedOrders.Count > 0)
            {
                var localTripSummary = currentLocalTripSummary.FirstOrDefault();
                if (localTripSummary.TripID.Equals(fetchedOrders.FirstOrDefault().TripID, StringComparison.OrdinalIgnoreCase) && localTripSummary.TripSummaryOrder.Count == fetchedOrders.Count)
                {
                    isLatest = true;
                }
            }
            if (isLatest == true)
            {
                return currentLocalTripSummary;
            }
            // The cached summaries are cleared before the rebuild, so summaries from outside the
            // seven days are dropped.
            DeleteAllLocalTripSummary(supplier);
            // Day offsets 0 to 6 cover the given date and the six days before it.
            var pastRecordDays = 7;
            // Gives each new trip the next Id in order of first appearance, starting at 0.
            var dBIndex = 0;
            Dictionary<string, TripSummaryModel> tripSummaryDictionary = new Dictionary<string, TripSummaryModel>();
            var startEndTripModel = GetAllLocalStartEndTripSummary(supplier);
            for (var i = 0; i < pastRecordDays; i++)
            {
                var currentDateToSearch = dateTime.AddDays(-i);
                var tripIdToSearch = $"{agentCodes[0]}-{currentDateToSearch.ToString("yyyyMMdd")}";
                fetchedOrders = (await FetchCloudTripSummaryBasedOnTripIDAsync(supplier, tripIdToSearch)).ToList();
                foreach (WordPress.WpOrder order in fetchedOrders)
                {
                    var tripId = order.TripID;
                    var tripDateTime = order.TripStartDateTime;
                    var createdByName = order.CreatedByName;
                    // A zero PaymentAmount falls back to DocumentTotal. For example, orders of 10,
                    // and of 0 with a DocumentTotal of 5, on one trip total 15.
                    decimal? paymentAmount = order.PaymentAmount != 0 ? order.PaymentAmount : order.DocumentTotal;
                    // A trip is Ongoing only when the stored start/end record is unended (Id 0)
                    // and its ID contains the order's trip ID; with no record or an ended one,
                    // every trip is Ended.
                    var status = startEndTripModel.Count > 0 ? (startEndTripModel.FirstOrDefault().TripID.Contains(tripId) && startEndTripModel.FirstOrDefault().Id == 0 ? AppResource.Ongoing : AppResource.Ended) : AppResource.Ended;
                    var tripSummaryModel = new TripSummaryModel();

                    // The first order of a trip creates its summary from that order's start time,
                    // creator, amount and status; later orders of the same trip only add their
                    // amount and join its order list.
                    if (!tripSummaryDictionary.ContainsKey(tripId))
                    {
                        tripSummaryModel = new TripSummaryModel
                        {
                            Id = dBIndex,
                            TripID = tripId,
                            StartTripDateTime = Convert.ToDateTime(tripDateTime),
                            CurrencySymbol = _settingsService.CurrencySymbol,
                            TotalTripAmount = paymentAmount.Value,
                            Status = status,
                            CreatedBy = createdByName
                        };
                        tripSummaryDictionary.Add(tripId, tripSummaryModel);
                        tripSummaryDictionary[tripId].TripSummaryOrder = new List<WordPress.WpOrder>();
                        tripSummaryDictionary[tripId].TripSummaryOrder.Add(order);
                        dBIndex++;
                    }
                    else
                    {
                        tripSummaryDictionary[tripId].TotalTripAmount += paymentAmount.Value;
                        tripSummaryDictionary[tripId].TripSummaryOrder.Add(order);
                    }
                }
            }
            var returnedTripSummaries = tripSummaryDictionary.Values.AsEnumerable().ToList();
            UpsertLocalTripSummary(supplier, returnedTripSummaries);
            return returnedTripSummaries;
        }

        public string[] GetTripIDArray(string tripId)
        {
            // A null or empty ID yields an empty array instead of being split, so callers receive
            // no parts.
            if (!tripId.IsNullOrEmpty())
            {
                return tripId.Split('-');
            }
            return Array.Empty<string>();
        }

        /// <summary>
        /// Returns the first dash part, the whole ID when it has no dash, or an empty string for a
        /// null or empty ID.
        /// </summary>
        public string GetTripIDAgentCode(string tripId)
        {
            var str = GetTripIDArray(tripId);
            if (str != null && str.Length > 0)
            {
                return str[0];
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the second dash part, or an empty string for a null or empty ID.
        /// </summary>
        public string GetTripIDDateTime(string tripId)
        {
            var str = GetTripIDArray(tripId);
            if (str != null && str.Length > 0)
            {
                return str[1];
            }
            return string.Empty;
        }

        /// <summary>
        /// Converts the third dash part to an int, so a non-empty ID needs at least three parts
        /// with a numeric third; a null or empty ID gives 0.
        /// </summary>
        public int GetTripIDNumber(string tripId)
        {
            var str = GetTripIDArray(tripId);
            if (str != null && str.Length > 0)
            {
                return Convert.ToInt32(str[2]);
            }
            return 0;
        }

        /// <summary>
        /// Formats as a two-digit day, the full month name, the year and a 12-hour time with an AM
        /// or PM designator, using the current culture.
        /// </summary>
        public string DateTimeToString(DateTime dateTime)
        {
            return dateTime.ToString("dd MMMM yyyy, h:mm tt");
        }

        /// <summary>
        /// A trip is ongoing when any stored start/end record has Id 0; an empty store, or one
        /// holding only ended records, gives false.
        /// </summary>
        public bool IsTripOngoing(Alvevo.Supplier supplier)
        {
            var startEndTripModel = GetAllLocalStartEndTripSummary(supplier);
            if (startEndTripModel.Count > 0)
            {
                return startEndTripModel.Where(i => i.Id == 0).Any();
            }
            return false;
        }

        /// <summary>
        /// Returns display text: "None" without agent codes, the no-record message when offline or
        /// when no summaries exist, and otherwise a formatted start time.
        /// </summary>
        public async Task<string> InitializeTripSummaryAsync(Alvevo.Supplier supplier, DateTime dateTime, IList<string> agentCodes)
        {
            if (agentCodes == null || !agentCodes.Any())
            {
                return "None";
            }
            if (_connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
            {
                return AppResource.TripSummaryNoRecordMessage;
            }
            else
            {
                var tripSummary = await FetchAndCacheTripSummaryAsync(supplier, dateTime, agentCodes);
                // With several summaries, it shows the one at index 1 rather than the first; with
                // a single summary, it shows that one.
                if (tripSummary.Count > 1)
                {
                    var index = 1;
                    var firstPreviousRecords = tripSummary[index];
                    return DateTimeToString(firstPreviousRecords.StartTripDateTime);
                }
                else if (tripSummary.Count == 1)
                {
                    return DateTimeToString(tripSummary.FirstOrDefault().StartTripDateTime);
                }
                return AppResource.TripSummaryNoRecordMessage;
            }
        }
    }
}
