/*
 * Xamarin.Forms page for CustomersViewModel; a tap on the page hides the menu by clearing the view
 * model's IsMenuVisible flag.
 */
using System;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class CustomersPage : BaseSimpleContentPage<CustomersViewModel>
    {
        public CustomersPage()
        {
            InitializeComponent();
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            // Only hides the menu and never shows it, so repeated taps leave it hidden.
            ViewModel.IsMenuVisible = false;
        }

    }
}
