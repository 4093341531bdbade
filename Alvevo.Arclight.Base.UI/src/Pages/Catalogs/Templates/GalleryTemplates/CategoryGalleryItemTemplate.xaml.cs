using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.GalleryTemplates
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CategoryGalleryItemTemplate : Frame
    {
		/// <summary>
		/// Tapping is routed by XAML to the nearest PellaDexCatalogViewModel ancestor's
		/// SelectItemCommand with this item's view model.
		/// </summary>
		public CategoryGalleryItemTemplate()
		{
			// Binding context must be a CatalogCategoryItemViewModel, as set by x:DataType.
			InitializeComponent();
		}
	}
}
