using System.Reactive.Linq;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.Constants;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.GalleryTemplates
{
    public partial class ProductInfoGalleryView : Grid
    {
        /// <summary>
        /// Code-behind for the collapsible product card; the layout, bindings and the warehouse
        /// list's ItemSelected handler wiring are declared in ProductInfoGalleryView.xaml.
        /// </summary>
        public ProductInfoGalleryView()
        {
            // Must run first: it builds the XAML tree, so named elements such as
            // expandableExpander stay null until this returns.
            InitializeComponent();
        }

        // A warehouse row is picked with its check box; the row itself does not stay selected.
        private void ClassApprovedItemListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
    }
}
