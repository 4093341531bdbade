using MvvmCross.Forms.Views;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Essential.Helpers;
using Alvevo.Arclight.Base.UI.Pages.OrderSummaryPages;
using Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.ListTemplates;
using Alvevo.Arclight.Base.Core.ViewModels;
using Stormlion.PhotoBrowser;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Xamarin.Essentials;
using Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.GridTemplates;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductSelectionCatalogPage : BaseContentPage<ProductSelectionCatalogViewModel>
    {
    }
}
