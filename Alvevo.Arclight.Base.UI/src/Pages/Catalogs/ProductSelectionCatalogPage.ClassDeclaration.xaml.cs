using MvvmCross.Forms.Views;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.ListTemplates;
using Alvevo.Arclight.Base.Core.ViewModels;
using Stormlion.PhotoBrowser;
using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;
using Xamarin.Essentials;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs
{
    public partial class ProductSelectionCatalogPage : BaseContentPage<ProductSelectionCatalogViewModel>
    {
    }
}
