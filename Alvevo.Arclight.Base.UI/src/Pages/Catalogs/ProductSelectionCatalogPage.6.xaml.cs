using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using MvvmCross.Forms.Presenters.Attributes;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs
{
    public partial class ProductSelectionCatalogPage : BaseContentPage<ProductSelectionCatalogViewModel>
    {
    
    }
}
