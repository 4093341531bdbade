/*
 * A rep delayed payment method whose name, slug, approval and input requirements all come from a
 * WpCloudPaymentMethod. Until that is set, the method is unavailable and reports an empty name and
 * slug. Create and update each choose one of two paths. When the cloud method requires none of
 * document number, payment date or proof of payment, create returns a selected item without a
 * screen and update lets only the amount change. Otherwise the new-payment screen asks for the
 * required fields, and the results are copied onto the item.
 */
using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Xamarin.Essentials.Interfaces;
using MvvmCross.Navigation;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment
{
    public class DelayedPaymentMethod : BaseRepDelayedPaymentMethod
    {
        public DelayedPaymentMethod(IAppConfigurationService appConfiguration, IMainThread mainThread, IMvxNavigationService navigation, ISettingsService settings) : base(appConfiguration, mainThread, navigation, settings)
        {
        }

        #region - IPaymentMethod implementation

        /// <summary>
        /// Has a public setter, so it can be assigned directly as well as through
        /// InitializeParameters.
        /// </summary>
        public WpCloudPaymentMethod CloudPaymentMethod { get; set; }

        public override string SvgIconPath => "resource://Alvevo.Arclight.Base.UI.Resources.Images.PaymentMethods.PaymentSlip.svg";

        public override string Name => CloudPaymentMethod?.Name ?? string.Empty;

        public override string Slug => CloudPaymentMethod?.Slug ?? string.Empty;

        public override bool HasPaymentFlow => false;

        /// <summary>
        /// The document-number requirement maps onto the screen's cheque-number field; each flag
        /// falls back to false when no cloud method is set.
        /// </summary>
        public bool IsChequeNumberRequired => CloudPaymentMethod?.RequiresDocumentNumber ?? false;
        public bool IsPaymentDateRequired => CloudPaymentMethod?.RequiresPaymentDate ?? false;
        public bool IsProofOfPaymentRequired => CloudPaymentMethod?.RequiresProofOfPayment ?? false;

        #endregion
        #region - Override(s)

        public override void InitializeParameters(WpUser user, WpCloudPaymentMethod cloudPaymentMethod)
        {
            // A null argument keeps any earlier CloudPaymentMethod instead of clearing it; user is
            // not used.
            if (cloudPaymentMethod == null)
                return;

            CloudPaymentMethod = cloudPaymentMethod;
        }

        public override bool IsAvailableFor(PaymentMode mode, WpUser user)
        {
            if (CloudPaymentMethod == null)
                return false;

            // Besides requiring a cloud method, only reps in Delayed mode qualify; unlike cash and
            // cheque, no separate cloud toggle is checked.
            return AppConfiguration.IsRep && mode == PaymentMode.Delayed;
        }

        public override bool IsApprovalRequired()
            => CloudPaymentMethod?.RequiresApproval ?? false;

        public override async Task<TransactionResult<DocumentItemViewModel>> ExecuteCreateNewPaymentMethodFlowAsync(decimal amount, string currencySymbol, DateTime? valueDate)
        {
            // For example, a cloud method requiring only a payment date takes the screen path,
            // while one requiring nothing takes the path with no screen.
            return !IsPaymentDateRequired && !IsProofOfPaymentRequired && !IsChequeNumberRequired ?
                await ExecuteCreateNewPaymentMethodFlowWithoutAdditionalRequirementsAsync(amount, currencySymbol, valueDate) :
                await ExecuteCreateNewPaymentMethodFlowWithAdditionalRequirementsAsync(amount, currencySymbol, valueDate);
        }

        private Task<TransactionResult<DocumentItemViewModel>> ExecuteCreateNewPaymentMethodFlowWithoutAdditionalRequirementsAsync(decimal amount, string currencySymbol, DateTime? valueDate)
            => Task.FromResult(TransactionResult<DocumentItemViewModel>.GetSuccessfulTransactionResult(ToHaveDocumentItemViewModel(amount, currencySymbol, valueDate)));

        private async Task<TransactionResult<DocumentItemViewModel>> ExecuteCreateNewPaymentMethodFlowWithAdditionalRequirementsAsync(decimal amount, string currencySymbol, DateTime? valueDate)
        {
            // PaymentDate is pre-filled with today even when it is not required; the Is...Required
            // flags tell the screen what to demand.
            var result = await CreateOrUpdateNewPaymentMethodAsync(new NewPaymentParameter
            {
                Amount = amount,
                CanModifyAmount = true,

                IsProofOfPaymentRequired = IsProofOfPaymentRequired,

                PaymentDate = DateTime.Today,

                IsChequeNumberRequired = IsChequeNumberRequired,

                IsPaymentDateRequired = IsPaymentDateRequired,
                
                Mode = Mode.Create
            });

            if (result == null)
                return TransactionResult<DocumentItemViewModel>.GetFailedTransactionResult(new OperationCanceledException(string.Empty), null);

            var item = ToHaveDocumentItemViewModel(result.Amount, currencySymbol, valueDate);
            
            // The proof image and date are copied whatever the flags say, while the cheque number
            // is copied only when a document number is required.
            item.ProofOfPaymentImageFile = result.ProofOfPaymentImageFile;
            item.PaymentDate = result.PaymentDate;

            if (IsChequeNumberRequired)
                item.ChequeNumber = result.ChequeNumber;

            return TransactionResult<DocumentItemViewModel>.GetSuccessfulTransactionResult(item);
        }

        public override async Task<TransactionResult<DocumentItemViewModel>> ExecuteUpdateNewPaymentMethodFlowAsync(DocumentItemViewModel documentItem)
        {
            return !IsPaymentDateRequired && !IsProofOfPaymentRequired && !IsChequeNumberRequired ? 
                await ExecuteUpdateNewPaymentMethodFlowWithoutAdditionalRequirementsAsync(documentItem) : 
                await ExecuteUpdateNewPaymentMethodFlowWithAdditionalRequirementsAsync(documentItem);
        }

        private async Task<TransactionResult<DocumentItemViewModel>> ExecuteUpdateNewPaymentMethodFlowWithoutAdditionalRequirementsAsync(DocumentItemViewModel documentItem)
        {
            // Amount-only edit, matching the create path that opens no screen.
            var result = await CreateOrUpdateNewPaymentMethodAsync(new NewPaymentParameter { Amount = documentItem.OutstandingAmount, CanModifyAmount = true, Mode = Mode.Update });

            if (result == null)
                return TransactionResult<DocumentItemViewModel>.GetFailedTransactionResult(new OperationCanceledException(string.Empty), null);

            documentItem.OutstandingAmount = result.Amount;

            return TransactionResult<DocumentItemViewModel>.GetSuccessfulTransactionResult(documentItem);
        }

        private async Task<TransactionResult<DocumentItemViewModel>> ExecuteUpdateNewPaymentMethodFlowWithAdditionalRequirementsAsync(DocumentItemViewModel documentItem)
        {
            var parameter = new NewPaymentParameter
            {
                Amount = documentItem.OutstandingAmount,
                CanModifyAmount = true,

                IsProofOfPaymentRequired = IsProofOfPaymentRequired,

                PaymentDate = documentItem.PaymentDate ?? DateTime.Today,
                ProofOfPaymentImageFile = documentItem.ProofOfPaymentImageFile,

                IsChequeNumberRequired = IsChequeNumberRequired,

                IsPaymentDateRequired = IsPaymentDateRequired,

                Mode = Mode.Update
            };

            var result = await CreateOrUpdateNewPaymentMethodAsync(parameter);

            if (result == null)
                return TransactionResult<DocumentItemViewModel>.GetFailedTransactionResult(new OperationCanceledException(string.Empty), null);

            documentItem.PaymentDate = result.PaymentDate;
            documentItem.OutstandingAmount = result.Amount;
            documentItem.ProofOfPaymentImageFile = result.ProofOfPaymentImageFile;

            // When no document number is required, the item keeps its existing cheque number.
            if (IsChequeNumberRequired)
                documentItem.ChequeNumber = result.ChequeNumber;

            return TransactionResult<DocumentItemViewModel>.GetSuccessfulTransactionResult(documentItem);
        }

        #endregion
    }
}
