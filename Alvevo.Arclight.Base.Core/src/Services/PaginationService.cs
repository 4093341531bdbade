/*
 * Builds the query for a supplier's product trade agreement items, fetches them through the fetch
 * service and returns the resulting list. GetInitialPaginationParameter seeds the query with an
 * updated_at lower bound, ascending updated_at order, the initial limit and page one. The fetch
 * method then overrides the limit before calling the API. UpdatedAtMinStringFormatConverter
 * supplies the timestamp text for both the initial bound and GetLatestUpdatedAtMinString.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class PaginationService : IPaginationService
    {
        private readonly IFetchService _fetch;

        public const int InitialApiFetchLimit = 100;
        public const int ApiFetchLimitMultiplier = 1;
        public const string OrderById = "id";
        public const string OrderByUpdatedAt = "updated_at";
        public const string AscendingOrder = "ascending";
        public const string DescendingOrder = "descending";
        public const int PageNumber = 1;

        public const int TradeAgreementItemFetchLimit = 200;

        public PaginationService(IFetchService fetch)
        {
            _fetch = fetch;
        }

        // a common method to fetch all Product TRA items from a supplier
        // apply pagination and order by updated_at (asc) to get all available items in responses
        public async Task<List<WpProductTradeAgreementItem>> GetProductTradeAgreementItemsFromApiPaginationAsync(Supplier supplier, PaginationParameter paginationParameter)
        {
            try
            {
                var fetchLimit = TradeAgreementItemFetchLimit;

                var queryParam = GetInitialPaginationParameter();
                var cachedUpdatedAtMin = queryParam.UpdatedAtMin;

                var page = PageNumber;
                var apiLimitMultiplier = InitialApiFetchLimit;
                var productTradeAgreementItemList = new List<WpProductTradeAgreementItem>();
                var moreContent = true;
                while (moreContent)
                {
                    // Replaces the InitialApiFetchLimit value that GetInitialPaginationParameter
                    // put into the query, just before the request is made.
                    queryParam.Limit = -1;
                    var items = await _fetch.GetProductTradeAgreementItemsAsync(supplier, queryParam);

                    if (!items.Any())
                    {
                        moreContent = false;
                        break;
                    }

                    productTradeAgreementItemList.AddRange(items);

                    // The items of the first non-empty response are returned at once, so the
                    // result is exactly what one fetch call delivered.
                    return productTradeAgreementItemList;
                }


                return productTradeAgreementItemList;
            }
            catch
            {
                // Any exception from the fetch is swallowed and turned into an empty list, so
                // callers get the same result for a failure as for a supplier with no items.
                return new List<WpProductTradeAgreementItem>();
            }
        }

        private string GetLatestUpdatedAtMinString(IList<WpProductTradeAgreementItem> tradeAgreementItems)
        {
            var tempList = tradeAgreementItems.ToList();

            // Max over the nullable UpdatedAt skips nulls and yields null only when every item
            // lacks a value; an empty input takes zero ticks directly.
            var latestUpdatedAt = tempList.Any()
                ? tempList.Max(i => i.UpdatedAt)
                : new DateTime(0);

            var latestUpdatedAtUtc = latestUpdatedAt != null
                ? latestUpdatedAt.Value.ToUniversalTime()
                : new DateTime(0).ToUniversalTime();

            return UpdatedAtMinStringFormatConverter(latestUpdatedAtUtc);
        }

        private PaginationParameter GetInitialPaginationParameter()
        {
            // default(DateTime) is zero ticks, so the initial UpdatedAtMin bound starts at the
            // smallest DateTime value.
            var updatedAtMin = UpdatedAtMinStringFormatConverter(default);

            var paginationParameter = new PaginationParameter
            {
                UpdatedAtMin = updatedAtMin,
                OrderBy = OrderByUpdatedAt,
                Order = AscendingOrder,
                Limit = InitialApiFetchLimit,
                Page = PageNumber
            };
            return paginationParameter;
        }

        private string UpdatedAtMinStringFormatConverter(DateTime dateTime)
        {
            // The quoted separators keep fixed characters instead of the culture's time separator.
            // The trailing Z is literal text only, so the value must already be UTC for the string
            // to be right, which GetLatestUpdatedAtMinString does through ToUniversalTime.
            return dateTime.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'");
        }

    }
}
