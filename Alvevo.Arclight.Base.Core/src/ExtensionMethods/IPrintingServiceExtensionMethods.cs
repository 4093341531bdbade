/*
 * Adds printing shortcuts for several document types. Each method asks a shared format provider to
 * turn its arguments into a byte payload. It then hands that payload to the printing service's
 * PrintAsync and returns the resulting bool. Arguments are passed to the provider unchanged, so
 * any filtering or layout happens there.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using MvvmCross;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.Core.ExtensionMethods
{
    public static class IPrintingServiceExtensionMethods
    {

        /// <summary>
        /// The provider is resolved from the MvvmCross IoC container when the static field is
        /// initialized, before first use of this class. IPrintingFormatProvider must therefore be
        /// registered before any of these methods is first called. A failed resolution surfaces as
        /// a TypeInitializationException.
        /// </summary>
        private static readonly IPrintingFormatProvider PrintingFormatProvider = Mvx.IoCProvider.Resolve<IPrintingFormatProvider>();

        public static async Task<bool> PrintB2bOrderAsync(this IPrintingService printing, WpOrder order, Supplier supplier)
        {
            var formattedBytes = PrintingFormatProvider.GetB2bOrderFormat(order, supplier);
            // Exceptions thrown while formatting or printing are captured in the returned task and
            // surface when it is awaited.
            return await printing.PrintAsync(formattedBytes);
        }

        public static async Task<bool> PrintPaymentReceiptAsync(this IPrintingService printing, WpOrder order, IEnumerable<DocumentItem> oweDocuments, IEnumerable<DocumentItem> haveDocuments)
        {
            var formattedBytes = PrintingFormatProvider.GetPaymentReceiptFormat(order, oweDocuments, haveDocuments);
            return await printing.PrintAsync(formattedBytes);
        }

        public static async Task<bool> PrintPaymentSummaryAsync(this IPrintingService printing, IEnumerable<WpOrder> orders, DateTime startDate, DateTime endDate, string representative, string paymentMethod, string status)
        {
            var formattedBytes = PrintingFormatProvider.GetPaymentSummaryFormat(orders, startDate, endDate, representative, paymentMethod, status);
            return await printing.PrintAsync(formattedBytes);
        }
        
        public static async Task<bool> PrintTripSummaryAsync(this IPrintingService printing, IEnumerable<WpOrder> documents, IEnumerable<InventoryReportItemGroup> vanSalesItems, IEnumerable<InventoryReportItemGroup> vanStockItems, string currencySymbol, WpUser representative, IEnumerable<TripSummarySelectionItemViewModel> tripSummarySelection)
        {
            var formattedBytes = PrintingFormatProvider.GetTripSummaryFormat(documents, vanSalesItems, vanStockItems, currencySymbol, representative, tripSummarySelection);
            return await printing.PrintAsync(formattedBytes);
        }

        public static async Task<bool> PrintDriveTripSummaryAsync(this IPrintingService printing, IEnumerable<InventoryReportItemGroup> vanSalesReturnItem, string currencySymbol, WpUser representative)
        {
            var formattedBytes = PrintingFormatProvider.GetDriveTripSummaryFormat(vanSalesReturnItem, currencySymbol, representative);
            return await printing.PrintAsync(formattedBytes);
        }
    }
}
