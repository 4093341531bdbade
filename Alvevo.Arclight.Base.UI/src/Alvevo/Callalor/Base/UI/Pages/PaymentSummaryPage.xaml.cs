/*
 * Code-behind for a Xamarin.Forms page bound to PaymentSummaryViewModel, which MvvmCross shows
 * wrapped in a navigation page, with its XAML compiled at build time.
 */
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using Xamarin.Forms.Xaml;
using Alvevo.Callalor.Base.Core.ViewModels;
using MvvmCross.Forms.Views;
using MvvmCross.ViewModels;
using System.Drawing;
using Color = Xamarin.Forms.Color;
using Alvevo.Callalor.Base.Core.ItemViewModels;

namespace Alvevo.Callalor.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentSummaryPage : BaseContentPage<PaymentSummaryViewModel>
    {
        public PaymentSummaryPage()
        {
            // Builds the controls declared in the page's XAML, so named elements cannot be used
            // before this call.
            InitializeComponent();
        }
    }
}
