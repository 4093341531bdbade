namespace Alvevo.Arclight.Base.UI.Pages
{
    using Alvevo.Arclight.Base.Core;
    using Alvevo.Arclight.Base.Core.ViewModels;
    using MvvmCross.Forms.Presenters.Attributes;
    using Xamarin.Forms;

    public partial class CatalogPage : BaseContentPage<CatalogViewModel>
    {
    }
}
