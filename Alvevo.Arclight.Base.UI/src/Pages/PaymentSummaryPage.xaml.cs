/*
 * Displays a payment summary page bound to PaymentSummaryViewModel and wrapped in a navigation
 * page; a tap gesture closes the view model's menu.
 */
using System;
using MvvmCross.Forms.Presenters.Attributes;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentSummaryPage : BaseContentPage<PaymentSummaryViewModel>
    {
        public PaymentSummaryPage()
        {
            // Builds the compiled XAML, which wires up the tap handler below.
            InitializeComponent();
        }

        private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // The tap only hides the menu and never reopens it.
            ViewModel.IsMenuVisible = false;
        }
    }
}
