/*
 * Code-behind for a list item view, a StackLayout whose content comes from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.ListTemplates {

    public partial class ProductSelectionListItemTemplate : StackLayout {

        public ProductSelectionListItemTemplate() {
            // Builds the child views from the paired XAML; named elements are null before this
            // call.
            InitializeComponent();
        }
    }
}
