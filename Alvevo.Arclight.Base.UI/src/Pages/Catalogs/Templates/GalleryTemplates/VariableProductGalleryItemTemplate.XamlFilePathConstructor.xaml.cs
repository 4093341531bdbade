/*
 * Provides the constructor for a gallery item view whose layout comes from the XAML file named in
 * the attribute.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.GalleryTemplates
{
    [XamlFilePath("Pages/Catalogs/Templates/GalleryTemplates/VariableProductGalleryItemTemplate.xaml")]
    public partial class VariableProductGalleryItemTemplate : ContentView
    {
        public VariableProductGalleryItemTemplate()
        {
            // Builds the child elements from the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
