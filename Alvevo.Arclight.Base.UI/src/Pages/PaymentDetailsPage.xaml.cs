/*
 * Xamarin.Forms page for PaymentDetailsViewModel, shown inside a navigation page, whose tap
 * handler hides the view model's menu.
 */
using System;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class PaymentDetailsPage : BaseContentPage<PaymentDetailsViewModel>
    {
        public PaymentDetailsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The menu's visibility lives on the view model, so a tap clears that flag rather than
        /// changing any page state.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ViewModel.IsMenuVisible = false;
        }
    }
}
