using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Cart.Templates
{
    [XamlFilePath("Pages/Cart/Templates/SalesReturnCartItemTemplate.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesReturnCartItemTemplate : ContentView
    {
    }
}
