/*
 * A StackLayout whose children are declared in XAML; its constructor only builds them, with no
 * behaviour added in code.
 */
using Alvevo.Arclight.Base.UI.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.ListTemplates
{
    public partial class CategoryListItemTemplate : StackLayout
    {
        public CategoryListItemTemplate()
        {
            InitializeComponent();
        }


    }
}
