namespace Alvevo.Arclight.Base.UI.Pages
{
    using Alvevo.Arclight.Base.Core;
    using Alvevo.Arclight.Base.Core.ViewModels;
    using Alvevo.Arclight.Base.UI.ItemViewModels;
    using Alvevo.Arclight.Base.UI.ViewModels;
    using MvvmCross.Forms.Presenters.Attributes;
    using Xamarin.Forms;
    using GroupItemViewModel = ItemViewModels.CatalogGroupItemViewModel;
    using ItemViewModel = ItemViewModels.CatalogItemViewModel;

    public partial class CatalogPage : BaseContentPage<CatalogViewModel>
    {
    }
}
