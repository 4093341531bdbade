/*
 * Declares a page compiled from XAML, built on BaseContentPage with ShareOfShelfViewModel as its
 * type argument.
 */
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShareOfShelfPage : BaseContentPage<ShareOfShelfViewModel>
    {
        public ShareOfShelfPage()
        {
            // Builds the controls declared in the page's XAML; without this call the page shows
            // none of them.
            InitializeComponent();
        }
    }
}
