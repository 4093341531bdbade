/*
 * A Xamarin.Forms page with build-time-compiled XAML, typed through its base class by
 * EpodTermsConditionsViewModel.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EpodTermsConditionsPage : BaseContentPage<EpodTermsConditionsViewModel>
    {
        public EpodTermsConditionsPage()
        {
            // Builds the controls declared in this page's XAML; without it the page has no
            // content.
            InitializeComponent();
        }
    }
}
