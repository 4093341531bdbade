using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.ListTemplates
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class NormalProductListTemplate : StackLayout
    {
        /// <summary>
        /// Row template whose bindings resolve against the row item and the nearest
        /// PellaDexCatalogViewModel ancestor for commands.
        /// </summary>
        public NormalProductListTemplate()
        {
            // Must run first so the compiled XAML builds the children and triggers before any
            // binding context arrives.
            InitializeComponent();
        }
    }
}
