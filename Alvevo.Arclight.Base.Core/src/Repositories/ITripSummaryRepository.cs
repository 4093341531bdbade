using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    /// <summary>
    /// Repository for retrieving the trip summary.
    /// </summary>
    public interface ITripSummaryRepository
    {
        /// <summary>
        /// Inserts a trip summary record to local database.
        /// </summary>
        void UpsertLocalTripSummary(Supplier supplier, TripSummaryModel tripSummaryModel);

        /// <summary>
        /// Inserts a trip summary record to local database.
        /// </summary>
        void UpsertLocalTripSummary(Supplier supplier, IList<TripSummaryModel> tripSummaryModel);

        /// <summary>
        /// Retrieves all trip summary records from local database.
        /// </summary>
        IList<TripSummaryModel> GetAllLocalTripSummary(Supplier supplier);

        /// <summary>
        /// Deletes all local trip summary records.
        /// </summary>
        void DeleteAllLocalTripSummary(Supplier supplier);

        /// <summary>
        /// Upsert Start and End Trip Summary Locally.
        /// </summary>
        void UpsertLocalStartEndTripSummary(Supplier supplier, StartEndTripSummaryModel tripSummaryModel);

        /// <summary>
        /// Gets all start and end trip summary locally.
        /// </summary>
        IList<StartEndTripSummaryModel> GetAllLocalStartEndTripSummary(Supplier supplier);

        /// <summary>
        /// Gets the DTO of the start and end trip summary.
        /// </summary>
        Task<StartEndTripSummaryModel> GetLocalStartEndTripSummary(Supplier supplier, IList<string> agentCodes, System.DateTime tripStartDateTime);

        /// <summary>
        /// Runs the end of trip summary, and computes all the data and returns the trip summary DTO.
        /// </summary>
        Task<StartEndTripSummaryModel> EndTripSummary(Supplier supplier, IList<string> agentCodes, System.DateTime tripStartDateTime);

        /// <summary>
        /// Deletes all local trip summary records.
        /// </summary>
        void DeleteAllLocalStartEndTripSummary(Supplier supplier);

        /// <summary>
        /// Retrieves trip summary based from given DateTime.
        /// </summary>
        Task<IList<WpOrder>> FetchCloudTripSummaryBasedOnDateTimeAsync(Supplier supplier, System.DateTime dateTime);

        /// <summary>
        /// Retrieves trip summary based from given trip ID.
        /// </summary>
        Task<IList<WpOrder>> FetchCloudTripSummaryBasedOnTripIDAsync(Supplier supplier, string tripID);

        /// <summary>
        /// Retrieves the orders data and created the trip summary and saved it locally.
        /// </summary>
        Task<IList<TripSummaryModel>> FetchAndCacheTripSummaryAsync(Supplier supplier, System.DateTime dateTime, IList<string> agentCodes);

        /// <summary>
        /// Gets the Trip ID components.
        /// </summary>
        string[] GetTripIDArray(string tripId);

        /// <summary>
        /// Gets the trip ID Agent Code.
        /// </summary>
        string GetTripIDAgentCode(string tripId);

        /// <summary>
        /// Gets the trip ID DateTime.
        /// </summary>
        string GetTripIDDateTime(string tripId);

        /// <summary>
        /// Gets the trip ID number.
        /// </summary>
        int GetTripIDNumber(string tripId);

        /// <summary>
        /// Formats a DateTime as it appears inside a trip ID. The GetTripID methods read that same
        /// layout back, so any change here must be made in both places.
        /// </summary>
        string DateTimeToString(System.DateTime dateTime);

        /// <summary>
        /// Answers from the local trip summary data alone; no supplier call to the cloud is
        /// involved.
        /// </summary>
        bool IsTripOngoing(Supplier supplier);

        /// <summary>
        /// Starts a trip summary for the given time and agent codes and returns its trip ID as a
        /// string. The GetTripID methods can split that ID into agent code, date time and number.
        /// </summary>
        Task<string> InitializeTripSummaryAsync(Supplier supplier, System.DateTime dateTime, IList<string> agentCodes);
    }
}
