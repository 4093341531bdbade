/*
 * Refit client for downloads from one root path, where the endpoint query value picks the data
 * set: orders, payment orders, products, customers, price book and visibilities. Each call returns
 * the raw HttpResponseMessage, leaving status checks and body decoding to the caller.
 */
using Refit;
using System.Net.Http;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Models.Endpoint {
    [Headers("Authorization: Basic")]
    public interface IWpRestApiCachedApi : IRestApiEndpoint {
        /// <summary>
        /// cs and user_id are appended after the fixed query, so secret s and user 7 give
        /// /?download=&amp;endpoint=customer_orders&amp;cs=s&amp;user_id=7.
        /// </summary>
        [Get("/?download=&endpoint=customer_orders")]
        Task<HttpResponseMessage> GetGzipUserOrders([AliasAs("cs")] string consumerSecret, [AliasAs("user_id")] int userId);

        [Get("/?download=&endpoint=customer_payment_orders")]
        Task<HttpResponseMessage> GetGzipUserPaymentOrders([AliasAs("cs")] string consumerSecret, [AliasAs("user_id")] int userId);

        [Get("/?download=&endpoint=products")]
        Task<HttpResponseMessage> GetGzipProductsInCategory([AliasAs("cs")] string consumerSecret, [AliasAs("category_id")] int categoryId);

        /// <summary>
        /// Same endpoint as GetGzipProductsInCategory but with no category_id, so no category
        /// filter is sent.
        /// </summary>
        [Get("/?download=&endpoint=products")]
        Task<HttpResponseMessage> GetGzipProducts([AliasAs("cs")] string consumerSecret);

        [Get("/?download=&endpoint=representative_orders")]
        Task<HttpResponseMessage> GetGzipRepresentativeOrders([AliasAs("cs")] string consumerSecret, [AliasAs("user_id")] int userId);

        [Get("/?download=&endpoint=representative_payment_orders")]
        Task<HttpResponseMessage> GetGzipRepresentativePaymentOrders([AliasAs("cs")] string consumerSecret, [AliasAs("user_id")] int userId);

        [Get("/?download=&endpoint=representative_customers")]
        Task<HttpResponseMessage> GetGzipRepresentativeUsers([AliasAs("cs")] string consumerSecret, [AliasAs("user_id")] int userId);

        /// <summary>
        /// Price book and visibility downloads take only the consumer secret.
        /// </summary>
        [Get("/?download=&endpoint=price_book")]
        Task<HttpResponseMessage> GetGzipPriceBook([AliasAs("cs")] string consumerSecret);

        [Get("/?download=&endpoint=product_visibilities")]
        Task<HttpResponseMessage> GetGzipProductVisibilities([AliasAs("cs")] string consumerSecret);

        [Get("/?download=&endpoint=category_visibilities")]
        Task<HttpResponseMessage> GetGzipCategoryVisibilities([AliasAs("cs")] string consumerSecret);
    }
}
