/*
 * Defines the page for TierBenefitViewModel, which MvvmCross shows as a content page wrapped in a
 * navigation page.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class TierBenefitPage : BaseContentPage<TierBenefitViewModel>
    {
        public TierBenefitPage()
        {
            // Builds the controls declared in this page's XAML.
            InitializeComponent();
        }
    }
}
