/*
 * The page is typed to CountOrderCatalogViewModel through the generic BaseContentPage parameter,
 * and its constructor only builds the XAML-declared layout, which is compiled at build time.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.ListTemplates;
using Alvevo.Arclight.Base.UI.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CountOrderCatalogPage : BaseContentPage<CountOrderCatalogViewModel>
    {
        public CountOrderCatalogPage()
        {
            // Builds the XAML-declared elements, so they must exist before any later code uses
            // them.
            InitializeComponent();
        }
    }
}
