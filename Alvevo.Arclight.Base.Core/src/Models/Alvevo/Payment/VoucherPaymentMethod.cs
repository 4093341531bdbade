/*
 * Describes the voucher method, which a rep app offers only for delayed payments. Creating and
 * updating both pass a NewPaymentParameter to the inherited CreateOrUpdateNewPaymentMethodAsync.
 * The amount is open to editing and a proof-of-payment image is required. A null result is
 * reported as a failed transaction holding an OperationCanceledException, so callers can tell a
 * cancelled flow apart from success.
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
    public class VoucherPaymentMethod : BaseRepDelayedPaymentMethod
    {
        public VoucherPaymentMethod(IAppConfigurationService appConfiguration, IMainThread mainThread, IMvxNavigationService navigation, ISettingsService settings)
            : base(appConfiguration, mainThread, navigation, settings)
        {
        }
        public override string SvgIconPath => "resource://Alvevo.Arclight.Base.UI.Resources.Images.PaymentMethods.Voucher.svg";

        public override string Name => AppResource.Voucher;

        public override string Slug => "voucher";

        public override bool HasPaymentFlow => false;

        public override bool IsAvailableFor(PaymentMode mode, WpUser user)
        {
            // Non-rep apps and other modes never offer vouchers; a missing voucher settings block
            // reads as disabled.
            if (AppConfiguration.IsRep && mode == PaymentMode.Delayed)
            {
                return PaymentSettings.VoucherDelayedPayment?.Enabled ?? false;
            }
            return false;
        }

        public override bool IsApprovalRequired()
        {
            // No settings block means no approval, which keeps vouchers eligible for the factory's
            // no-approval list.
            return PaymentSettings.VoucherDelayedPayment?.RequiresApproval ?? false;
        }

        public override async Task<TransactionResult<DocumentItemViewModel>> ExecuteCreateNewPaymentMethodFlowAsync(decimal amount, string currencySymbol, System.DateTime? valueDate)
        {
            var result = await CreateOrUpdateNewPaymentMethodAsync(new NewPaymentParameter
            {
                Amount = amount,
                CanModifyAmount = true,
                IsProofOfPaymentRequired = true,
                Mode = Mode.Create,
            });

            if (result is null)
            {
                return TransactionResult<DocumentItemViewModel>.GetFailedTransactionResult(new System.OperationCanceledException(string.Empty));
            }

            // Uses the amount returned in the result, since CanModifyAmount lets it differ from
            // the one passed in.
            var vm = ToHaveDocumentItemViewModel(result.Amount, currencySymbol, valueDate);
            vm.ProofOfPaymentImageFile = result.ProofOfPaymentImageFile;
            return TransactionResult<DocumentItemViewModel>.GetSuccessfulTransactionResult(vm);
        }

        public override async Task<TransactionResult<DocumentItemViewModel>> ExecuteUpdateNewPaymentMethodFlowAsync(DocumentItemViewModel documentItem)
        {
            // Passes the item's current amount and image along so they serve as the starting
            // values.
            var result = await CreateOrUpdateNewPaymentMethodAsync(new NewPaymentParameter
            {
                Amount = documentItem.OutstandingAmount,
                CanModifyAmount = true,
                IsProofOfPaymentRequired = true,
                ProofOfPaymentImageFile = documentItem.ProofOfPaymentImageFile,
                Mode = Mode.Update,
            });

            if (result is null)
            {
                return TransactionResult<DocumentItemViewModel>.GetFailedTransactionResult(new System.OperationCanceledException(string.Empty));
            }

            // Writes back onto the caller's item and returns that same instance.
            documentItem.OutstandingAmount = result.Amount;
            documentItem.ProofOfPaymentImageFile = result.ProofOfPaymentImageFile;
            return TransactionResult<DocumentItemViewModel>.GetSuccessfulTransactionResult(documentItem);
        }
    }
}
