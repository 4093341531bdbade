/*
 * Gives the list item template a parameterless constructor that loads its XAML-declared layout.
 */
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.ListTemplates {
    public partial class CountOrderListItemTemplate {
        
        public CountOrderListItemTemplate() {
            // Named XAML elements stay null until this call runs.
            this.InitializeComponent();
        }
    }
}
