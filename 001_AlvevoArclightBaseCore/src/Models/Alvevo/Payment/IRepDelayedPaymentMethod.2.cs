using Alvevo.Arclight.Base.Core.ItemViewModels;
using System;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment {
    /// <summary>
    /// Payment method created or updated later by a representative, returning a document item.
    /// </summary>
    public interface IRepDelayedPaymentMethod {
        /// <summary>
        /// Value date is optional; null leaves it unset.
        /// </summary>
        Task<TransactionResult<DocumentItemViewModel>> ExecuteCreateNewPaymentMethodFlowAsync(decimal amount, string currencySymbol, DateTime? valueDate);

        Task<TransactionResult<DocumentItemViewModel>> ExecuteUpdateNewPaymentMethodFlowAsync(DocumentItemViewModel documentItem);
    }
}
