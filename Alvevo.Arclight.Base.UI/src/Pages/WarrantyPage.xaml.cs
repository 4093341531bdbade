/*
 * Shows a page tied to a WarrantyTaskViewModel and builds its layout from XAML when created.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WarrantyPage : BaseContentPage<WarrantyTaskViewModel>
    {
        public WarrantyPage()
        {
            // Builds the page's controls from its XAML markup; without this call the page would
            // show nothing.
            this.__InitComponentRuntime();
        }
    }
}
