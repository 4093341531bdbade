/*
 * Declares async resolution of scanned input for a supplier and cart into an
 * ExternalBarcodeScannerResult, as an order, a product, or either.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IExternalBarcodeScannerHandlerService
    {
        Task<ExternalBarcodeScannerResult> GetOrderOrProductScannedAsync(Supplier supplier, string scannedInput, int branchId, string cartName);

        /// <summary>
        /// Unlike the other two lookups, the order lookup takes no branchId.
        /// </summary>
        Task<ExternalBarcodeScannerResult> GetOrderScannedAsync(Supplier supplier, string scannedInput, string cartName);

        Task<ExternalBarcodeScannerResult> GetProductScannedAsync(Supplier supplier, string scannedInput, int branchId, string cartName);
    }
}
