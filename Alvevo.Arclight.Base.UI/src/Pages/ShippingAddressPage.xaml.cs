/*
 * Intercepts the back button on the shipping address page, asking the user to confirm discarding
 * changes and leaving only if they agree.
 */
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using System;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class ShippingAddressPage : BaseContentPage<ShippingAddressViewModel>
    {
        public ShippingAddressPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // The override must return synchronously, so the awaited dialog is queued on the main
            // thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                bool answer = await DisplayAlert(AppResource.DiscardChanges, AppResource.DiscardChangesQuestion + " " + AppResource.ThisActionCannotBeUndone, AppResource.Confirm, AppResource.Cancel);
                if (answer)
                {
                    await Navigation.PopAsync();
                }
            });
            // True cancels the default back navigation; leaving happens only through PopAsync
            // above.
            return true;
        }
    }
}
