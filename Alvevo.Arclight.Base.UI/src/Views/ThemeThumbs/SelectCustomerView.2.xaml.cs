using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.ThemeThumbs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectCustomerView : ContentView
    {
    }
}
