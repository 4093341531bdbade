using System;
using Alvevo.Callalor.Base.Core.ViewModels;
using Alvevo.Callalor.Base.UI.Helpers.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Callalor.Base.UI.Pages
{
    public partial class CustomersPage : BaseSimpleContentPage<CustomersViewModel>
    {
        public CustomersPage()
        {
            InitializeComponent();
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            // Only ever hides the side menu; this handler never toggles it back open.
            ViewModel.IsMenuVisible = false;
        }

    }
}
