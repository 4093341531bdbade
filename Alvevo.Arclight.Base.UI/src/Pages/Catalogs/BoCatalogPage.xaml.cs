/*
 * Declares a page tied to BoCatalogViewModel that MvvmCross shows wrapped in a navigation page,
 * with its layout defined in XAML.
 */
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.UI.Views;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class BoCatalogPage : BaseContentPage<BoCatalogViewModel>
    {
        public BoCatalogPage()
        {
            // Builds the controls declared in the XAML, so named elements must not be used before
            // this call.
            InitializeComponent();
        }
    }
}
