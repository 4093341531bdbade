/*
 * Code-behind for a XAML-compiled Xamarin.Forms page whose base page type is parameterized with
 * SupplierHomeViewModel.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Views.PageSegments;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupplierHomePage : BaseSimpleContentPage<SupplierHomeViewModel>
    {
        public SupplierHomePage()
        {
            // Builds the controls declared in the page's XAML, so none of them exist before this
            // call.
            InitializeComponent();
        }
    }
}
