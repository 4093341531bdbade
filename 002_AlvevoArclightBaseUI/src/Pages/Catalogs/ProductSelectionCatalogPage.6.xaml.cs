using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Home;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.Core.Interfaces.View;
using MvvmCross.Forms.Presenters.Attributes;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class ProductSelectionCatalogPage : BaseContentPage<ProductSelectionCatalogViewModel>
    {
    
    }
}
