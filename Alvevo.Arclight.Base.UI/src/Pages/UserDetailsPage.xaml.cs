/*
 * Code-behind for a compiled XAML page whose generic base type ties it to UserDetailsViewModel.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserDetailsPage : BaseContentPage<UserDetailsViewModel>
    {
        public UserDetailsPage()
        {
            // Builds the XAML-declared controls, so any named element is usable only after this
            // call.
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
