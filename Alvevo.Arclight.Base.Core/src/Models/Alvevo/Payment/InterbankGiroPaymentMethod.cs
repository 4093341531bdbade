/*
 * Describes the interbank GIRO method, available only in a rep app for delayed payments. Its
 * create and update flows pass a NewPaymentParameter to the inherited
 * CreateOrUpdateNewPaymentMethodAsync. The parameter carries an editable amount, a required
 * proof-of-payment image and a payment date that starts at today. Whether the date is marked
 * required follows the backdating setting, read each time a flow starts. A null result is treated
 * as cancellation and returned as a failed transaction wrapping an OperationCanceledException.
 * Otherwise the amount, image and date are taken from the result.
 */
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using MvvmCross.Navigation;
using Xamarin.Essentials.Interfaces;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment
{
    public class InterbankGiroPaymentMethod : BaseRepDelayedPaymentMethod
    {
        public InterbankGiroPaymentMethod(IAppConfigurationService appConfiguration, IMainThread mainThread, IMvxNavigationService navigation, ISettingsService settings)
            : base(appConfiguration, mainThread, navigation, settings)
        {
        }

        public override string SvgIconPath => "resource://Alvevo.Arclight.Base.UI.Resources.Images.PaymentMethods.IBG.svg";

        public override string Name => AppResource.InterbankGiro;

        public override string Slug => "interbank_giro";

        public override bool HasPaymentFlow => false;

        public override bool IsAvailableFor(PaymentMode mode, WpUser user)
        {
            // Any mode other than Delayed, or a non-rep app, hides the method regardless of
            // settings; a missing GIRO settings block reads as disabled.
            if (AppConfiguration.IsRep && mode == PaymentMode.Delayed)
            {
                return PaymentSettings.InterbankGiroDelayedPayment?.Enabled ?? false;
            }
            return false;
        }

        public override bool IsApprovalRequired()
        {
            // A missing settings block means no approval is needed.
            return PaymentSettings.InterbankGiroDelayedPayment?.RequiresApproval ?? false;
        }

        public override async Task<TransactionResult<DocumentItemViewModel>> ExecuteCreateNewPaymentMethodFlowAsync(decimal amount, string currencySymbol, System.DateTime? valueDate)
        {
            // Today is only the starting date; result.PaymentDate below carries whatever date
            // comes back.
            var result = await CreateOrUpdateNewPaymentMethodAsync(new NewPaymentParameter
            {
                Amount = amount,
                CanModifyAmount = true,
                IsProofOfPaymentRequired = true,
                PaymentDate = System.DateTime.Today,
                IsPaymentDateRequired = Settings.CloudSettings.SettingsPayment.InterbankGiroDelayedPayment.BackdatingEnabled,
                Mode = Mode.Create,
            });

            if (result is null)
            {
                return TransactionResult<DocumentItemViewModel>.GetFailedTransactionResult(new System.OperationCanceledException(string.Empty));
            }

            // The item is built from the returned amount, which may differ from the requested one
            // because CanModifyAmount is true.
            var vm = ToHaveDocumentItemViewModel(result.Amount, currencySymbol, valueDate);
            vm.ProofOfPaymentImageFile = result.ProofOfPaymentImageFile;
            vm.PaymentDate = result.PaymentDate;
            return TransactionResult<DocumentItemViewModel>.GetSuccessfulTransactionResult(vm);
        }

        public override async Task<TransactionResult<DocumentItemViewModel>> ExecuteUpdateNewPaymentMethodFlowAsync(DocumentItemViewModel documentItem)
        {
            // An item that has no date yet starts from today rather than null.
            var result = await CreateOrUpdateNewPaymentMethodAsync(new NewPaymentParameter
            {
                Amount = documentItem.OutstandingAmount,
                CanModifyAmount = true,
                IsProofOfPaymentRequired = true,
                PaymentDate = documentItem.PaymentDate ?? System.DateTime.Today,
                ProofOfPaymentImageFile = documentItem.ProofOfPaymentImageFile,
                IsPaymentDateRequired = Settings.CloudSettings.SettingsPayment.InterbankGiroDelayedPayment.BackdatingEnabled,
                Mode = Mode.Update,
            });

            if (result is null)
            {
                return TransactionResult<DocumentItemViewModel>.GetFailedTransactionResult(new System.OperationCanceledException(string.Empty));
            }

            // The passed item is updated in place and returned itself, so callers holding it see
            // the change.
            documentItem.PaymentDate = result.PaymentDate;
            documentItem.OutstandingAmount = result.Amount;
            documentItem.ProofOfPaymentImageFile = result.ProofOfPaymentImageFile;
            return TransactionResult<DocumentItemViewModel>.GetSuccessfulTransactionResult(documentItem);
        }
    }
}
