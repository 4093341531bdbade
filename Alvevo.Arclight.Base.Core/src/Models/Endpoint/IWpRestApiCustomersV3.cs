/*
 * Declares a Refit client for the dawnbreaker v3 customer routes: looking up users by email, id,
 * phone or role, creating and updating them, and fetching orders and tokens. It also generates
 * payment links. Refit fills each {name} placeholder from the parameter with the same name,
 * ignoring case. Bodies are sent as JSON unless they are marked UrlEncoded. The email overloads of
 * GetUser and GetUsersByEmail differ only in whether includeLastDocumentNumbers is sent.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Containers;
using Refit;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
    public interface IWpRestApiCustomersV3 : IRestApiEndpoint
    {
        [Get("/wp-json/dawnbreaker/v3/customers/{email}")]
        Task<WpUserContainer> GetUser(string email);

        [Get("/wp-json/dawnbreaker/v3/customers/by-email?user_email={email}")]
        Task<WpUserArrayContainer> GetUsersByEmail(string email);

        [Get("/wp-json/dawnbreaker/v3/customers/{email}?includeLastDocumentNumbers={IncludeLastDocumentNumbers}")]
        Task<WpUserContainer> GetUser(string email, bool IncludeLastDocumentNumbers);

        [Get("/wp-json/dawnbreaker/v3/customers/by-email?user_email={email}&includeLastDocumentNumbers={IncludeLastDocumentNumbers}")]
        Task<WpUserArrayContainer> GetUsersByEmail(string email, bool IncludeLastDocumentNumbers);

        /// <summary>
        /// minimumUpdatedAt has no placeholder in the route, so Refit appends it as an extra query
        /// parameter.
        /// </summary>
        [Get("/wp-json/dawnbreaker/v3/customers/{userId}/orders?status={status}&customOrderFieldKey={customOrderFieldKey}&customOrderFieldValue={customOrderFieldValue}&customOrderFieldCompare={customOrderFieldCompare}&customOrderFieldType={customOrderFieldType}")]
        Task<WpOrdersContainer> GetOrders(int userId, string minimumUpdatedAt, string status, string customOrderFieldKey, string customOrderFieldValue, string customOrderFieldCompare, string customOrderFieldType);

        /// <summary>
        /// The container is sent as a JSON body, while PostNewUser below form-encodes the same
        /// type.
        /// </summary>
        [Post("/wp-json/dawnbreaker/v3/customers/{userId}")]
        Task<WpUserContainer> PostUser(int userId, [Body]WpUserContainer user);

        /// <summary>
        /// This int overload always requests the last document numbers and the default device, and
        /// takes no flag parameter.
        /// </summary>
        [Get("/wp-json/dawnbreaker/v3/customers/{userId}?includeLastDocumentNumbers=1&includeDefaultDevice=1")]
        Task<WpUserContainer> GetUser(int userId);

        [Post("/wp-json/dawnbreaker/v3/customers/{userId}/update/push-token")]
        Task<WpUserContainer> PostUpdateDeviceId(int userId, [Body(BodySerializationMethod.UrlEncoded)]UpdateDeviceContainer container);

        /// <summary>
        /// Only a role filter is sent to the by-email route.
        /// </summary>
        [Get("/wp-json/dawnbreaker/v3/customers/by-email?role={role}")]
        Task<WpUsersContainer> GetUsers(string role);

        /// <summary>
        /// The phone parameter fills the billing_phone key.
        /// </summary>
        [Get("/wp-json/dawnbreaker/v3/customers/by-phone/select/by-select-role?role={role}&billing_phone={phone}")]
        Task<WpUsersContainer> GetUsersByPhoneAndRole(string phone, string role);

        [Get("/wp-json/dawnbreaker/v3/customer/{userId}/up-token?token={key}")]
        Task<WpUserTokenContainer> GetUserToken(int userId, string key, [Body(BodySerializationMethod.UrlEncoded)] WpEmptyPostContainer post);

        [Post("/wp-json/dawnbreaker/v3/new-consumer")]
        Task<WpUserContainer> PostNewUser([Body(BodySerializationMethod.UrlEncoded)]WpUserContainer user);

        /// <summary>
        /// The payment container is form-encoded, and userId selects the customer in the path.
        /// </summary>
        [Post("/wp-json/dawnbreaker/v3/customers/{userId}/generate-payment")]
        Task<WpPaymentLink> PostGeneratePaymentLink(int userId, [Body(BodySerializationMethod.UrlEncoded)]WpGeneratePaymentLinkContainer payment);
        

    }
   
}
