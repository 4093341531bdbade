/*
 * Declares the customer routes as a Refit interface. Refit generates the client at runtime: each
 * {name} argument fills the route path, and other simple arguments go into the query string under
 * their AliasAs names. Several methods share a route and differ only in the query they add or the
 * container the reply is read into. The caller picks the overload whose reply shape it needs.
 */
using System.Threading.Tasks;
using Refit;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
	/// <summary>
	/// The header carries only the Basic scheme name; whatever builds the client has to supply the
	/// credential itself.
	/// </summary>
	[Headers("Authorization: Basic")]
	public interface IWpRestApiCustomersV3 : IRestApiEndpoint
	{
		[Get("/customers/email/{email}")]
		Task<WordPress.Containers.WpUserContainer> GetUser(string email);

		/// <summary>
		/// Same route as GetUser(string), but the reply is read as an array container rather than a
		/// single user.
		/// </summary>
		[Get("/customers/email/{email}")]
		Task<WpUserArrayContainer> GetUsersByEmail(string email);

		/// <summary>
		/// include_last_document_numbers is not in the route template, so Refit appends it as a
		/// query parameter.
		/// </summary>
		[Get("/customers/email/{email}")]
		Task<WordPress.Containers.WpUserContainer> GetUser(string email, [AliasAs("include_last_document_numbers")] bool IncludeLastDocumentNumbers);

		[Get("/customers/email/{email}")]
		Task<WpUserArrayContainer> GetUsersByEmail(string email, [AliasAs("include_last_document_numbers")] bool IncludeLastDocumentNumbers);
		
		/// <summary>
		/// The limit filter is fixed in the template. The six string filters become query
		/// parameters, and Refit leaves out any that are null, so callers pass null for filters
		/// they don't need.
		/// </summary>
		[Get("/customers/{userId}/orders?filter[limit]=-1")]
		Task<WordPress.Containers.WpOrdersContainer> GetOrders(int userId,
			[AliasAs("filter[updated_at_min]")] string minimumUpdatedAt,
			[AliasAs("filter[status]")] string status,
			[AliasAs("custom_order_field_key")] string customOrderFieldKey,
			[AliasAs("custom_order_field_value")] string customOrderFieldValue,
			[AliasAs("custom_order_field_compare")] string customOrderFieldCompare,
			[AliasAs("custom_order_field_type")] string customOrderFieldType);

		[Post("/customers/{userId}")]
		Task<WordPress.Containers.WpUserContainer> PostUser(int userId, [Body] WordPress.Containers.WpUserContainer user);

		[Get("/customers/{userId}")]
		Task<WordPress.Containers.WpUserContainer> GetUser(int userId);

		/// <summary>
		/// Posts to the same route as PostUser but with an UpdateDeviceContainer body, so only the
		/// fields that container serializes are sent.
		/// </summary>
		[Post("/customers/{userId}")]
		Task<WordPress.Containers.WpUserContainer> PostUpdateDeviceId([AliasAs("userId")] int userId, [Body] UpdateDeviceContainer container);

		[Get("/customers?filter[limit]=-1&filter[role]={role}")]
		Task<WordPress.Containers.WpUsersContainer> GetUsers(string role);

		[Get("/customers?phone={phone}&filter[role]={role}")]
		Task<WordPress.Containers.WpUsersContainer> GetUsersByPhoneAndRole(string phone, string role);

		/// <summary>
		/// The X-BO-KEY header is set per call from key, and the empty container still gives the
		/// POST a serialized body.
		/// </summary>
		[Post("/customers/{userId}/token")]
		Task<WordPress.Containers.WpUserTokenContainer> GetUserToken(int userId, [Header("X-BO-KEY")] string key, [Body] WordPress.Containers.WpEmptyPostContainer post);

		[Post("/customers")]
		Task<WordPress.Containers.WpUserContainer> PostNewUser([Body] WordPress.Containers.WpUserContainer user);
		
		/// <summary>
		/// Shares the token route with GetUserToken but sends a payment-link body without the
		/// X-BO-KEY header, and reads the reply as WpPaymentLink.
		/// </summary>
		[Post("/customers/{userId}/token")]
		Task<WordPress.WpPaymentLink> PostGeneratePaymentLink(int userId, [Body] WordPress.Containers.WpGeneratePaymentLinkContainer payment);
	}
}
