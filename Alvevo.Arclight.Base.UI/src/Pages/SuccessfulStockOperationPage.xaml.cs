/*
 * Code-behind for a page tied to SuccessfulStockOperationViewModel through BaseContentPage, with
 * its XAML compiled at build time.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SuccessfulStockOperationPage : BaseContentPage<SuccessfulStockOperationViewModel>
    {
        public SuccessfulStockOperationPage()
        {
            // Creates the controls declared in this page's XAML.
            this.InitializeComponent();
        }
    }
}
