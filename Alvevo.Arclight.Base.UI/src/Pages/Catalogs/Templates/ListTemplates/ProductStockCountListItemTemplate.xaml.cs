/*
 * Code-behind for a StackLayout whose content is declared in XAML compiled at build time; the
 * class adds no behavior beyond loading that markup.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.UI.Views;
using Humanizer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.ListTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductStockCountListItemTemplate : StackLayout
    {
        public ProductStockCountListItemTemplate()
        {
            // Creates the child views and bindings declared in the XAML; without this call the
            // layout would stay empty.
            InitializeComponent();
        }
    }
}
