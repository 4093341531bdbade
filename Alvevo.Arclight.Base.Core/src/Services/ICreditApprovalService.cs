/*
 * Declares credit approval operations scoped to a supplier and user id. It covers items,
 * status-slug checks, average payment timeliness as text and days, and credit limit text.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface ICreditApprovalService
    {
        /// <summary>
        /// Fetching is async; the synchronous GetCreditApprovals takes the same supplier and user
        /// id.
        /// </summary>
        Task FetchAndCacheCreditApprovalsAsync(Supplier supplier, int userId);
        List<CreditApprovalDataItemViewModel> GetCreditApprovals(Supplier supplier, int userId);
        bool IsCreditApproval(string orderStatusSlug);
        (string AveragePaymentTimelinessText, double AveragePaymentTimelinessDays) GetAveragePaymentTimelinessTextAndAverageDays(List<CreditApprovalDataItemViewModel> items);
        ObservableCollection<CreditApprovalItemViewModel> ToCreditApprovalItems(List<CreditApprovalDataItemViewModel> items, string currencySymbol);
        string GetCreditLimitText(decimal outstanding, decimal creditLimit, string currencySymbol);
    }
}
