/*
 * Holds the user- and customer-related cloud settings read from JSON with Newtonsoft. Some of
 * these settings are also stored through LiteDB. A few derived read-only properties are kept out
 * of both JSON and the database. They give callers null-free lists and a pagination switch.
 */
using System.Collections.Generic;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    public class WpCloudUsers
    {
        [JsonProperty("default_price_tag")]
        public string DefaultPriceTag { get; set; }

        /// <summary>
        /// Typed as object, so Newtonsoft keeps whatever JSON token arrives, whether a primitive or
        /// a nested token; callers must inspect its runtime type.
        /// </summary>
        [JsonProperty("enable_customer_details_update")]
        public object EnableCustomerDetailsUpdate { get; set; }

        [JsonProperty("enable_representatives_add_customer")]
        public WpCloudAppToShow EnableRepresentativesAddCustomer { get; set; }

        [JsonProperty("enable_representatives_update_own_details")]
        public object EnableRepresentativesUpdateOwnDetails { get; set; }

        [JsonProperty("enable_representatives_update_customers_details_attributes")]
        public object EnableRepresentativesUpdateCustomersDetailsAttributes { get; set; }

        [JsonProperty("tasks")]
        public IList<WpCloudSettingTasks> AvailableTasks { get; set; }

        /// <summary>
        /// Nullable, so a missing key stays null instead of becoming false.
        /// </summary>
        [JsonProperty("enable_tasks_nonscheduled_customers")]
        public bool? EnableTasksNonscheduledCustomers { get; set; }

        [JsonProperty("default_customer_status")]
        public string DefaultCustomerStatus { get; set; }

        [JsonProperty("order_statuses_to_create_delivery_task")]
        public IList<string> OrderStatusesToCreateDeliveryTask { get; set; }

        [JsonProperty("update_customer_gps_locations")]
        public bool UpdateCustomerGpsLocations { get; set; }

        [JsonProperty("hide_prices_by_default")]
        public bool HidePricesByDefault { get; set; }

        [JsonProperty("subuser_attributes")]
        public List<string> SubuserAttributes { get; set; }

        /// <summary>
        /// When SubuserAttributes is null, each read returns a new empty list, so adding to that
        /// result is not kept.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public List<string> SubuserAttributeList => SubuserAttributes ?? new List<string>();

        [JsonProperty("consumer_attributes")]
        public List<string> ConsumerAttributes { get; set; }

        [JsonIgnore]
        [BsonIgnore]
        public List<string> ConsumerAttributeList => ConsumerAttributes ?? new List<string>();

        [JsonProperty("user_pagination_limit")]
        public int? UserPaginationLimit { get; set; }

        /// <summary>
        /// Pagination is on only for a positive limit: null gives false, 0 gives false and 50 gives
        /// true.
        /// </summary>
        [JsonIgnore]
        [BsonIgnore]
        public bool FetchUsersWithPagination => UserPaginationLimit != null && UserPaginationLimit > 0;
    }
}
