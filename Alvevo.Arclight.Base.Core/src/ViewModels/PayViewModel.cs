/*
 * Screen that receives payment details and closes itself with the payment result passed to
 * Complete.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels
{
    using Alvevo.Arclight.Base.Core.Models.Razer;
    using Alvevo.Arclight.Base.Core.Resources;
    using MvvmCross.ViewModels;

    public class PayViewModel : BaseViewModel<RazerPaymentDetails, RazerPaymentResult>
    {
        public override string Title => AppResource.Pay;

        public void Complete(RazerPaymentResult paymentResult)
        {
            // Hands the result back to whoever navigated to this screen.
            Navigation.Close(this, paymentResult);
        }
    }
}
