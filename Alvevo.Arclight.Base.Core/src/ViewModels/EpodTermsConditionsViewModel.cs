/*
 * Shows the configured ePOD terms and routes the user onward. Accepting opens either the ePOD QR
 * page or partial order editing in ePOD mode, passing that editor's result back to this page's
 * caller.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class EpodTermsConditionsViewModel : BaseViewModel<EpodTermsAndConditionsParameter, OrderUpdatingResult>
    {
        public override string Title => AppResource.TermsConditions;

        public string EpodTermsAndConditions => Settings.CloudSettings.Ordering.EpodTermsAndConditions;

        public ICommand GoToEpodQrCommand => new Command(async () => await GoToEpodQrAsync());
        public ICommand GoToSupplierHomeCommand => new Command(async () => await GoToSupplierHomeAsync());

        private async Task GoToEpodQrAsync()
        {
            // The caller's flag picks the path; this branch opens the QR page before closing, so
            // the caller gets no result.
            if (InitialParameter.IsNavigatingToEpodQrCodePage)
            {
                await Navigation.Navigate<EpodQrViewModel>();
                await Navigation.Close(this);
            }
            else
            {
                var partialEditingResult = await Navigation.Navigate<PartialEditOrderViewModel, PartialEditOrderParameter, OrderUpdatingResult>(new PartialEditOrderParameter
                {
                    CartName = InitialParameter.CartName,
                    Order = InitialParameter.Order,
                    Mode = PartialEditOrderMode.Epod
                });

                // Closing only after the editor returns hands the editor's result straight to this
                // page's caller.
                await Navigation.Close(this, partialEditingResult);
            }
        }

        private async Task GoToSupplierHomeAsync()
        {
            // Declining closes this page without opening another page or passing a result.
            await Navigation.Close(this);
        }
    }
}
