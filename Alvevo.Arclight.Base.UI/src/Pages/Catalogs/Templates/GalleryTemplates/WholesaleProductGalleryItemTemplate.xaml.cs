using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Syncfusion.XForms.Buttons;
using FFImageLoading.Forms;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.GalleryTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WholesaleProductGalleryItemTemplate : Frame
    {
        /// <summary>
        /// Layout, bindings and triggers live in the XAML; commands resolve from the nearest
        /// PellaDexCatalogViewModel ancestor, with this card's item as parameter.
        /// </summary>
        public WholesaleProductGalleryItemTemplate()
        {
            InitializeComponent();
        }
    }
}
