using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.ListTemplates
{
    public partial class VariableProductListItemTemplate : ContentView
    {
        /// <summary>
        /// Row template; binds to CatalogVariableProductItemViewModel and commands on the enclosing
        /// PellaDexCatalogViewModel.
        /// </summary>
        public VariableProductListItemTemplate()
        {
            InitializeComponent();
        }
    }
}
