/*
 * Contract for the delayed-payment create and update flows, each returning a transaction result
 * that wraps a DocumentItemViewModel; the implementations shown return a failed result when the
 * user cancels.
 */
using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment
{
    public interface IRepDelayedPaymentMethod
    {
        Task<TransactionResult<DocumentItemViewModel>> ExecuteCreateNewPaymentMethodFlowAsync(decimal amount, string currencySymbol, DateTime? valueDate);
        Task<TransactionResult<DocumentItemViewModel>> ExecuteUpdateNewPaymentMethodFlowAsync(DocumentItemViewModel documentItem);
    }
}
