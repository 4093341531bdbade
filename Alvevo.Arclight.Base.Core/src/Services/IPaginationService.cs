/*
 * Declares one async call that loads WpProductTradeAgreementItem records for a supplier from an
 * API, paged as set by a PaginationParameter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
namespace Alvevo.Arclight.Base.Core.Services
{
	public interface IPaginationService
	{
		Task<List<WpProductTradeAgreementItem>> GetProductTradeAgreementItemsFromApiPaginationAsync(Supplier supplier, PaginationParameter paginationParameter);
	}
}
