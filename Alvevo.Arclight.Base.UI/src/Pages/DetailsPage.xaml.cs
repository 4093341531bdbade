using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    /// <summary>
    /// Shows the about, terms and privacy texts (DetailsViewModel); the first commit has no page for
    /// this view model, so the presenter had nothing to show.
    /// </summary>
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailsPage : BaseContentPage<DetailsViewModel>
    {
        public DetailsPage()
        {
            this.InitializeComponent();
        }
    }
}
