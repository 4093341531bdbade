/*
 * Declares report generation for a supplier and representative. Pdf methods hand back a Stream for
 * the caller to use, while Receipt methods complete with no value.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
namespace Alvevo.Arclight.Base.Core.Services
{
	public interface IInventoryReportService
	{
		/// <summary>
		/// Branch-scoped; the selection and the order list are optional and default to null when
		/// omitted.
		/// </summary>
		Task<Stream> GenerateTripSummaryPdfAsync(Supplier supplier, WpUser representative, int branchId, IEnumerable<TripSummarySelectionItemViewModel> tripSummarySelection = null, IList<WpOrder> tripSumamryOrders = null);
		Task GenerateTripSummaryReceiptAsync(Supplier supplier, WpUser representative, int branchId, IEnumerable<TripSummarySelectionItemViewModel> tripSummarySelection = null, IList<WpOrder> tripSumamryOrders = null);
		/// <summary>
		/// The drive variants take no branchId and no selection list, only an optional order list.
		/// </summary>
		Task<Stream> GenerateDriveTripSummaryPdfAsync(Supplier supplier, WpUser representative, IList<WpOrder> tripSumamryOrders = null);
		Task GenerateDriveTripSummaryReceiptAsync(Supplier supplier, WpUser representative, IList<WpOrder> tripSumamryOrders = null);
		/// <summary>
		/// Takes a branchId like the trip summary methods but has no optional lists.
		/// </summary>
		Task<Stream> GenerateInvetoryReportAsync(Supplier supplier, WpUser representative, int branchId);
	}
}
