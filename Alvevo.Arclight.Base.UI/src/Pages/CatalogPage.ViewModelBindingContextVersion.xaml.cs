/*
 * Builds the catalog page from its XAML markup and makes its catalog view model the source for the
 * markup's data bindings.
 */
namespace Alvevo.Arclight.Base.UI.Pages
{
    using Alvevo.Arclight.Base.Core.ItemViewModels;
    using Alvevo.Arclight.Base.Core.ViewModels;
    using Alvevo.Arclight.Base.UI.Helpers;
    using Alvevo.Arclight.Base.UI.Models;
    using Alvevo.Arclight.Base.UI.Services;
    using MvvmCross.Forms.Presenters.Attributes;
    using Newtonsoft.Json;
    using Syncfusion.SfListView.XForms;
    using Syncfusion.SfPullToRefresh.XForms;
    using Syncfusion.SfRotator.XForms;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class CatalogPage : BaseContentPage<CatalogViewModel>
    {
        public CatalogPage()
        {
            this.InitializeComponent();

            // Runs after InitializeComponent, so the controls from the markup already exist and
            // inherit this context unless they set their own.
            this.BindingContext = this.ViewModel;
        }
    }
}
