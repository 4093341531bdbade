/*
 * Code-behind for a list item view whose layout is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.ListTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesReturnListItemTemplate : ContentView
    {
        public SalesReturnListItemTemplate()
        {
            // Builds the elements declared in the paired XAML markup; named elements stay null
            // until this runs.
            InitializeComponent();
        }
    }
}
