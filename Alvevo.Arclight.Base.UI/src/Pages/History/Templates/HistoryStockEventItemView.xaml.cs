/*
 * Code-behind for a Xamarin.Forms view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.History.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryStockEventItemView : ContentView
    {
        public HistoryStockEventItemView()
        {
            // Builds the XAML-defined content, so named elements are usable only after this call.
            InitializeComponent();
        }
    }
}
