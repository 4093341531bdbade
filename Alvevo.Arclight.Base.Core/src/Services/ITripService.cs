/*
 * Declares trip management for a supplier. It covers listing and placing pending trips, publishing
 * and cancelling trips, converting document items into trip tasks, and building trip and driver
 * view models. It also upserts pending trips and their tasks, fetches and caches trips and
 * drivers, and applies side effects to orders and documents around delivery. Several calls
 * identify a trip by both a numeric id and an offlineableId string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface ITripService
    {
        IList<LvTrip> GetPendingTrips(Supplier supplier);

        Task<bool> TryPlacePendingTripAsync(LvTrip trip);

        /// <summary>
        /// Each resulting task is tied to the given representative id and scheduled timestamp.
        /// </summary>
        IList<WpTask> ToTripTasks(IList<TripDocumentItemViewModel> orderList, int lvRepresentativeId, DateTime tripTimestampScheduled);

        /// <summary>
        /// PublishTrip reports success as a bool. CancelTrip and the upsert and replace methods
        /// below return a string, and each takes the id and the offlineableId together.
        /// </summary>
        bool PublishTrip(Supplier currentSupplier, int id, string offlineableId);

        string CancelTrip(Supplier currentSupplier, int id, string offlineableId);

        void InitializeCleanPendingTripWithMissingCloudId();

        Task<TripItemViewModel> ToTripItemViewModelAsync(LvTrip trip);

        Task<IList<TripItemViewModel>> ToTripItemViewModelsAsync(IList<LvTrip> trips);

        void SendPendingTripTaskAttemptedEvent(ITask task, WpOrder order = null, bool forced = false);

        void TripDeliveryTaskSideEffect(WpOrder order, OrderParameter param = null);

        void SendPendingTripCreatedLocallyUpdateUiEvent(LvTrip trip);

        string UpsertPendingTripTask(Supplier supplier, int id, string offlineableId, WpTask tripTask);

        string UpsertPendingTrip(Supplier supplier, int id, string offlineableId, LvTrip trip);

        string ReplacePendingTripTasks(Supplier supplier, int id, string offlineableId, IList<WpTask> tripTasks);

        DriverItemViewModel ToDriverItemViewModel(WpUser user);

        /// <summary>
        /// To fetch trips and drivers (cached) and update trips of documents - previously delivery trips
        /// <see cref="Core.Services.TripSummaryService.FetchAndCacheTripsAndDriversThenAnnotateOrderDeliveryTripsAsync"/>
        /// </summary>
        Task<IList<LvTrip>> FetchAndCacheTripsAndDriversAsync(Supplier supplier, int representativeId, int limit, bool forced = false);
        /// <summary>
        /// Returns the annotated orders and the fetched trips together as a tuple, bounded by the
        /// representative and the limit.
        /// </summary>
        Task<(IList<WpOrder>, IList<LvTrip>)> FetchAndCacheTripsAndDriversThenAnnotateDocumentsAsync(Supplier supplier, int representativeId, int limit);

        IList<WpUser> GetVisibleDriversAsync(Supplier supplier, WpUser currentUser);

        WpOrder UpdateDeliveredAtField(WpOrder order);
        
        /// <summary>
        /// Change the DBC document status to be "Ready for Fulfillment" after asn number has been response for from XERO
        /// </summary>
        void SideEffectChangeDocumentsToReadyForPlanning(Supplier supplier, IEnumerable<int?> nullableIds, bool forcedUpdateCloud = false);
    }
}
