using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.ListTemplates {
    public partial class CountOrderListItemTemplate : StackLayout {
        
        public CountOrderListItemTemplate() {
            // Builds the XAML layout; bindings expect a CatalogCountOrderItemViewModel binding
            // context.
            this.InitializeComponent();
        }
    }
}
