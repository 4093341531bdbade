/*
 * Declares async downloads for a Supplier covering catalog products, price history, the price
 * book, customer information and ageing, documents and the journey plan. Some of these calls take
 * a start and end date.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using System;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IDownloadService
    {
        /// <summary>
        /// This call combines the products and price-history downloads and uses a single date range
        /// for both.
        /// </summary>
        Task DownloadBothCatalogProductsAndPriceHistoryAsync(Supplier supplier, DateTime startDate, DateTime endDate);

        Task DownloadCatalogProductsAsync(Supplier supplier);

        Task DownloadCatalogPriceHistoryAsync(Supplier supplier, DateTime startDate, DateTime endDate);

        Task DownloadCatalogPriceBookAsync(Supplier supplier);

        Task DownloadCustomersInformationAsync(Supplier supplier);

        Task DownloadCustomersAgeingAsync(Supplier supplier);

        Task DownloadAllDocumentsAsync(Supplier supplier, DateTime startDate, DateTime endDate);

        Task DownloadOutstandingDocumentsAsync(Supplier supplier);

        Task DownloadJourneyPlanAsync(Supplier supplier, DateTime startDate, DateTime endDate);
    }
}
