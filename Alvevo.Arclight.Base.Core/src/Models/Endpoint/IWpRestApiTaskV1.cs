/*
 * Declares a Refit client for task endpoints: Refit generates the implementation, filling
 * {representativeId} in each route from the parameter of the same name and sending every other
 * non-body parameter as a query string key named by its AliasAs attribute. The GET methods differ
 * only in route family and in which filter keys they send, so a caller picks a filter set by
 * picking a method. The POST overloads serialize their [Body] argument as the request content and
 * read the response into the declared return type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Refit;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
    /// <summary>
    /// Placed on the interface, so every request below carries an Authorization header with the
    /// Basic scheme; the header text itself holds no credential value.
    /// </summary>
    [Headers("Authorization: Basic")]
    public interface IWpRestApiTaskV1 : IRestApiEndpoint
    {
        #region GET
        /// <summary>
        /// Sends the range under from_timestamp_scheduled and to_timestamp_scheduled, while
        /// GetTaskHistoryBasedOnTimestampAndCustomer sends it under from_timestamp and
        /// to_timestamp; these are separate query keys, so switching between the two methods
        /// changes which keys carry the range.
        /// </summary>
        [Get("/tasks/{representativeId}")]
        Task<IList<WpTask>> GetTaskHistoryBasedOnTimestampScheduledAndCustomer(int representativeId, [AliasAs("customer_user_id")] int customerUserId, [AliasAs("from_timestamp_scheduled")] string fromTimestamp, [AliasAs("to_timestamp_scheduled")] string toTimestamp);

        [Get("/tasks/{representativeId}")]
        Task<IList<WpTask>> GetTaskHistoryBasedOnTimestampScheduled(int representativeId, [AliasAs("from_timestamp_scheduled")] string fromTimestamp, [AliasAs("to_timestamp_scheduled")] string toTimestamp);

        [Get("/tasks/{representativeId}")]
        Task<IList<WpTask>> GetTaskHistoryBasedOnTimestampAndCustomer(int representativeId, [AliasAs("customer_user_id")] int customerUserId, [AliasAs("from_timestamp")] string fromTimestamp, [AliasAs("to_timestamp")] string toTimestamp);

        [Get("/tasks/{representativeId}")]
        Task<IList<WpTask>> GetTaskHistoryBasedOnTimestamp(int representativeId, [AliasAs("from_timestamp")] string fromTimestamp, [AliasAs("to_timestamp")] string toTimestamp);

        [Get("/tasks/{representativeId}")]
        Task<IList<WpTask>> GetTaskHistoryBasedOnTypeAndTimestamp(int representativeId, [AliasAs("type")] string taskType, [AliasAs("from_timestamp")] string fromTimestamp, [AliasAs("to_timestamp")] string toTimestamp);

        [Get("/tasks/{representativeId}")]
        Task<IList<WpTask>> GetTaskHistoryBasedOnTypeAndTimestampScheduled(int representativeId, [AliasAs("type")] string taskType, [AliasAs("from_timestamp_scheduled")] string fromTimestamp, [AliasAs("to_timestamp_scheduled")] string toTimestamp);

        /// <summary>
        /// Sends only the type key and no time range.
        /// </summary>
        [Get("/tasks/{representativeId}")]
        Task<IList<WpTask>> GetTaskHistoryBasedOnType(int representativeId, [AliasAs("type")] string taskType);

        // --- For LV ---
        [Get("/representatives/{representativeId}/tasks")]
        Task<IList<WpTask>> GetTaskHistoryBasedOnTimestampScheduledAndCustomerForLvJourneyPlan(int representativeId, [AliasAs("customer_user_id")] int customerUserId, [AliasAs("from_timestamp_scheduled")] string fromTimestamp, [AliasAs("to_timestamp_scheduled")] string toTimestamp);

        /// <summary>
        /// Sends the same query keys as its /tasks counterpart above, but the representative id
        /// goes inside /representatives/{representativeId}/tasks.
        /// </summary>
        [Get("/representatives/{representativeId}/tasks")]
        Task<IList<WpTask>> GetTaskHistoryBasedOnTimestampScheduledForLvJourneyPlan(int representativeId, [AliasAs("from_timestamp_scheduled")] string fromTimestamp, [AliasAs("to_timestamp_scheduled")] string toTimestamp);

        [Get("/representatives/{representativeId}/tasks")]
        Task<IList<WpTask>> GetTaskHistoryBasedOnTimestampAndCustomerForLvJourneyPlan(int representativeId, [AliasAs("customer_user_id")] int customerUserId, [AliasAs("from_timestamp")] string fromTimestamp, [AliasAs("to_timestamp")] string toTimestamp);

        [Get("/representatives/{representativeId}/tasks")]
        Task<IList<WpTask>> GetTaskHistoryBasedOnTimestampForLvJourneyPlan(int representativeId, [AliasAs("from_timestamp")] string fromTimestamp, [AliasAs("to_timestamp")] string toTimestamp);

        [Get("/representatives/{representativeId}/tasks")]
        Task<IList<WpTask>> GetTaskHistoryBasedOnTypeAndTimestampForLvJourneyPlan(int representativeId, [AliasAs("type")] string taskType, [AliasAs("from_timestamp")] string fromTimestamp, [AliasAs("to_timestamp")] string toTimestamp);

        [Get("/representatives/{representativeId}/tasks")]
        Task<IList<WpTask>> GetTaskHistoryBasedOnTypeAndTimestampScheduledForLvJourneyPlan(int representativeId, [AliasAs("type")] string taskType, [AliasAs("from_timestamp_scheduled")] string fromTimestamp, [AliasAs("to_timestamp_scheduled")] string toTimestamp);

        [Get("/representatives/{representativeId}/tasks")]
        Task<IList<WpTask>> GetTaskHistoryBasedOnTypeForLvJourneyPlan(int representativeId, [AliasAs("type")] string taskType);

        /// <summary>
        /// Sends every filter at once. Refit leaves out a query key whose value is null, so a null
        /// string drops its key. customer_user_id, limit and page are ints, so they are always
        /// sent; passing 0 sends 0.
        /// </summary>
        [Get("/representatives/{representativeId}/tasks")]
        Task<IList<WpTask>> GetTaskHistoryForLvJourneyPlan(int representativeId, [AliasAs("customer_user_id")] int customerId, [AliasAs("type")] string taskType, [AliasAs("from_timestamp")] string fromTimestamp, [AliasAs("to_timestamp")] string toTimestamp, [AliasAs("from_timestamp_scheduled")] string fromTimestampScheduled, [AliasAs("to_timestamp_scheduled")] string toTimestampScheduled, [AliasAs("order_by")] string orderBy, [AliasAs("order")] string order, [AliasAs("limit")] int limit, [AliasAs("page")] int page);
        #endregion

        #region POST
        /// <summary>
        /// The two /tasks/{representativeId} overloads are chosen at compile time by the static
        /// type of the body argument, and both return a WpTask.
        /// </summary>
        [Post("/tasks/{representativeId}")]
        Task<WpTask> PostTask([Body] WpTaskBackwardCompatibility task, int representativeId);

        [Post("/tasks/{representativeId}")]
        Task<WpTask> PostTask([Body] WpTask task, int representativeId);

        /// <summary>
        /// Posts to /tasks with no representative id in the route and reads the response as an
        /// LvTask.
        /// </summary>
        [Post("/tasks")]
        Task<LvTask> PostTask([Body] LvTask task);
        #endregion
    }
}
