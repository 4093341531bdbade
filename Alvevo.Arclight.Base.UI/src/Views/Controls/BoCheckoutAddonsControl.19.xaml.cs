using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    public partial class BoCheckoutAddonsControl : ContentView
    {
    }
}
