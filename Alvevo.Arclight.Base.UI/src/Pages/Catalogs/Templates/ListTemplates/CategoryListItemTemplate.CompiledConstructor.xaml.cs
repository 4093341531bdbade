/*
 * Supplies the constructor for a partial list item view whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.ListTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoryListItemTemplate
    {
        public CategoryListItemTemplate()
        {
            // Builds the markup's visual tree; elements named in the XAML stay null until this
            // runs.
            this.InitializeComponent();
        }
    }
}
