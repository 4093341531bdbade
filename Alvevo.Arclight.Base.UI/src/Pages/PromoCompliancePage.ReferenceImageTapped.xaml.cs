/*
 * Reacts to a tap on the reference-image rotator by reading which item it is showing and passing
 * that index to the page's view model through SelectedReferenceImage.
 */
using Alvevo.Arclight.Base.UI.Behaviors;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using FFImageLoading.Forms;
using MvvmCross;
using Syncfusion.SfRotator.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.UI.Views;


namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromoCompliancePage : BaseContentPage<PromoComplianceViewModel>
    {
        void ReferenceImageTapped(object sender, EventArgs e)
        {
            // Taps from a sender that is not an SfRotator do nothing, so the index always comes
            // from the rotator that raised the event.
            if (sender is SfRotator rotatorView)
            {
                var vm = (BindingContext as PromoComplianceViewModel);
                var currentIndex = rotatorView.CurrentItemIndex;
                vm.SelectedReferenceImage(currentIndex);
            }
        }
    }
}
