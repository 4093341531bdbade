using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoCheckoutAddonsControl : ContentView
    {
    }
}
