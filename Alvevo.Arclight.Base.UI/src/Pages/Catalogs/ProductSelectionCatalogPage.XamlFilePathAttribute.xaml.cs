using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs
{
    /// <summary>Represents the Product Catalog</summary>
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlFilePath("Pages/Catalogs/ProductSelectionCatalogPage.xaml")]
    public partial class ProductSelectionCatalogPage : BaseContentPage<ProductSelectionCatalogViewModel>
    {
    }
}
