/*
 * Code-behind for a compiled XAML page typed to DynamicPageViewModel; the constructor only loads
 * its markup.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicPage : BaseContentPage<DynamicPageViewModel>
    {
        public DynamicPage()
        {
            InitializeComponent();
        }
    }
}
