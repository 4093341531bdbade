using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlCategory(categoryName: "Base", displaySequence: 1, category: Category.Page, pageName: "User Details Page", pathPostExtension: ".ForArtist", pathPreExtension: "Pages/")]
    public partial class UserDetailsPage : BaseContentPage<UserDetailsViewModel>
    {
        public UserDetailsPage()
        {
        }

        /// <summary>
        /// Only forwards to the base page's close handling, so overriding adds nothing unless extra
        /// cleanup is placed here.
        /// </summary>
        protected override void OnClosed()
        {
            base.OnClosed();
        }

        /// <summary>
        /// Only forwards to the base page; page-specific work on appearing should go after the base
        /// call so the base page's own appearing logic still runs.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
